using System.IO;
using System.Xml.Linq;
using Xunit;

namespace DbUpdate.Tests
{
	public class UpdateTests
	{
		[Fact]
		public void MaterialsGoIntoAnEmptyNewerVersion()
		{
			Catalogs.NewRoot();
			Catalogs.Write(null, "Materials.xml", Catalogs.Table("Materials", "Name,E", "S235,210000", "S355,210000"));
			Catalogs.Folder("2011");

			Base.Initialize();
			Location src = Base.GetLocation("2010"), dst = Base.GetLocation("2011");
			Assert.True(Base.InitializeUpdate(ref src, ref dst));
			Location.File file = (Location.File)src.Files[0];
			Base.Update(ref file);

			string target = Path.Combine(Catalogs.Folder("2011"), "Materials.xml");
			Assert.Equal(new[] { "S235,210000", "S355,210000" }, Catalogs.Rows(target, "Materials"));
		}
	}
}
