// Stand-in for System.Runtime.InteropServices.Marshal.ReleaseComObject. There is no COM here, and
// Mono's own method throws for any object that is not a COM object. Compiled beside Base.cs, this
// class is the one Base.cs binds to (warning CS0436), so Base.cs stays as it is.
namespace System.Runtime.InteropServices
{
	internal static class Marshal
	{
		// The stand-in databases hold no file open, so there is nothing to release.
		public static int ReleaseComObject(object o)
		{
			return 0;
		}
	}
}
