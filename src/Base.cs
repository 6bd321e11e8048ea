using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IDbRootLib;
using DAO;

namespace DbUpdate
{
	// Структура данных:
	//
	// Присутствуют варианты записи схем БД и их соответсвия
	// редакциям САПР Autodesk
	//
	// Схема представлена классом Location, который содержит
	// местоположение библиотеки, её имя и ссылки на файлы
	// базы данных. Ссылаться на файлы можно через класс File.
	// В данном классе содержится местоположение файла,
	// местоположение файла-шаблона для копирования структуры
	// БД при создании новой, тип БД и местоположение новой БД.
	public class Base
	{
		public enum DatabaseType
		{
			E_MATERIALS,	// Materials.mdb
			E_PROFILES,		// ShaprofAmerican.mdb
			E_REINFORCING_BARS,
			E_WIRE_FABRICS,
			E_UNKNOWN
		};

		// Используемые глобальные обьекты
		public static Events events = null;	// Обьект обработки событий
		public static Log log = new Log();	// Лог процесса

		// Глобальные переменные хранят данные
		protected static ArrayList m_versions = new ArrayList();	// Список известных схем

		// Запись лога процесса обновления
		public static string StoreSessionLog()
		{
			log.Store();
			return log.File;
		}

		///////////////////

		// Проверяет наличие возможных схем библиотек
		protected static void DetectAvailableVersions()
		{
			log.StoreMsg("Available versions");
			log.Begin();
			// The list is rebuilt from scratch on every detection, so repeated calls do not
			// duplicate entries.
			m_versions.Clear();

			string path = Environment.GetFolderPath(
				System.Environment.SpecialFolder.ApplicationData);
			path += "\\Autodesk";

			// Проверяем схему 2010 и ранее
			string oldPath = path + "\\Common Data";
			// The older scheme is a single location named "2010". Its folder is not scanned for
			// subfolders.
			if ( Directory.Exists(oldPath) == true )
			{
				string refPath = Environment.GetFolderPath(
					System.Environment.SpecialFolder.CommonProgramFiles);
				refPath += "\\Autodesk Shared\\Structural\\Common Data\\Data";
				if ( !Directory.Exists(refPath) )
				{
					// An empty reference path means that no shared data folder was found.
					refPath = "";	// Указатель пока не ставим, после ищем
				}

				// Анализируем поддиректории старой схемы
				// Файлов в директории здесь не испаользуется,
				// т.к. по факту только две схемы: 2010 и все остальные
				Location loc = new Location( "2010", oldPath, refPath );
				m_versions.Add(loc);

				// Вывод отладочной информации
				log.StoreMsg("Version 2010 (or previous)");
				log.Begin();
				log.StoreMsg("Location: " + oldPath);
				log.StoreMsg("Reference path: " + refPath);
				log.Begin("Files count: " + loc.Files.Count);
				for ( int i=0; i < loc.Files.Count; i++ )
				{
					string s = "";
					s += Path.GetFileName(((Location.File)loc.Files[i]).Path);
					s += ", Type: ";
					s += ((Location.File)loc.Files[i]).Type;
					log.StoreMsg(s);
				}
				log.End();
				log.End();
			}

			// Проверяем схему 2011 и позднее
			path += "\\Structural\\Common Data";
			if ( Directory.Exists(path) == true )
			{
				// Each subfolder of the newer scheme is a separate version, named after the
				// folder, for example "2012".
				string[] subDirs = Directory.GetDirectories(path);

				for ( int i=0; i < subDirs.Count(); i++ )
				{
					// Формирование полного пути к образцу схемы
					string subDirPath = subDirs[i];
					// The version name is the folder's own name, the last segment of its path.
					string name = Path.GetFileName(subDirPath);
					string refPath = Environment.GetFolderPath(
						System.Environment.SpecialFolder.CommonApplicationData);
					refPath += "\\Autodesk\\Structural\\Common Data\\";
					refPath += name;
					if ( !Directory.Exists(refPath) )
					{
						refPath = "";	// Указатель пока не ставим, после ищем
					}

					// Анализируем поддиректорию
					Location loc = new Location( name, subDirPath, refPath );
					m_versions.Add(loc);

					// Вывод отладочной информации
					log.StoreMsg("Version " + name);
					log.Begin();
					log.StoreMsg("Location: " + subDirPath);
					log.StoreMsg("Reference path: " + refPath);
					log.Begin("Files count: " + loc.Files.Count);
					for ( int j=0; j < loc.Files.Count; j++ )
					{
						string s = "";
						s += Path.GetFileName(((Location.File)loc.Files[j]).Path);
						s += ", Type: ";
						s += ((Location.File)loc.Files[j]).Type;
						log.StoreMsg(s);
					}
					log.End();
					log.End();
				}
			}
			log.End();
		}
		// Возвращает перечень дискавернутых схем
		public static ArrayList Versions
		{
			get
			{
				return m_versions;
			}
		}

		////////////////////////////////////////////////////////////

		// Инициализация процесса обновления

		// Инициализация глобальных переменных
		public static void Initialize()
		{
			// Определяем перечень дисккаверных схем
			DetectAvailableVersions();

			// Добавляем спец. вариант - по своему выбору
			m_versions.Add( new Location("Custom", "", "") );
		}

		// Показывает имя типа БД
		public static string GetTypeName( DatabaseType databaseType )
		{
			switch ( databaseType )
			{
				case DatabaseType.E_MATERIALS:
					return "E_MATERIALS";
				case DatabaseType.E_PROFILES:
					return "E_PROFILES";
				case DatabaseType.E_REINFORCING_BARS:
					return "E_REINFORCING_BARS";
				case DatabaseType.E_WIRE_FABRICS:
					return "E_WIRE_FABRICS";
			};
			return "E_UNKNOWN";
		}

		// По имени файла определяет тип БД
		public static DatabaseType GetType( string filePath )
		{
			DatabaseType dt = DatabaseType.E_UNKNOWN;

			DbDatabase db = new DbDatabaseClass();
			// Sequential access is enough here, because only the table names are read.
			db.Source.ForceXML = false;
			db.Source.FilePath = filePath;
			db.Source.SequentialAccess = true;

			// Определение типа по таблице
			if ( dt == DatabaseType.E_UNKNOWN )
				for ( int i=0; i < db.TablesCount; i++ )
				{
					if ( db.TableName(i).ToLower() == "shape" )
					{
						dt = DatabaseType.E_PROFILES;
						break;
					}
				}

			if ( dt == DatabaseType.E_UNKNOWN )
				for ( int i=0; i < db.TablesCount; i++ )
				{
					if ( db.TableName(i).ToLower() == "materials" )
					{
						dt = DatabaseType.E_MATERIALS;
						break;
					}
				}

			if ( dt == DatabaseType.E_UNKNOWN )
				for ( int i=0; i < db.TablesCount; i++ )
				{
					if ( db.TableName(i).ToLower() == "bardef" )
					{
						dt = DatabaseType.E_REINFORCING_BARS;
						break;
					}
				}

			if ( dt == DatabaseType.E_UNKNOWN )
				for ( int i=0; i < db.TablesCount; i++ )
				{
					if ( db.TableName(i).ToLower() == "reinforcing net" )
					{
						dt = DatabaseType.E_WIRE_FABRICS;
						break;
					}
				}

			// The COM object is released at once so that the file is not kept open.
			System.Runtime.InteropServices.Marshal.ReleaseComObject(db);
			db = null;

			return dt;
		}

		// Взвращает обьект-схему по её имени
		public static Location GetLocation( string name )
		{
			// The search ignores case. It returns the first match, or null when there is none.
			name = name.ToLower();
			for ( int i=0; i < m_versions.Count; i++ )
				if ( ((Location)m_versions[i]).Name.ToLower() == name )
					return ((Location)m_versions[i]);
			return null;
		}

		// Инициализирует процесс - создает перечень файлов, которые будут обработаны
		public static bool InitializeUpdate( ref Location src, ref Location dst )
		{
			// Схемы не определены
			if ( src == null || dst == null )
				return false;

			log.StoreMsg("Update profile");
			log.Begin();
			log.StoreMsg("source version: " + src.Name);
			log.StoreMsg("destination version: " + dst.Name);

			for ( int i = 0; i < src.Files.Count; i++ )
			{
				Location.File file = ((Location.File)src.Files[i]);
				if ( file.Type == DatabaseType.E_PROFILES )
				{
					// Файл-шаблон для обновления структуры уже ищется
					string fileNameTemp = dst.FindFile( "ruserpro.xml" );
					// A template that is not found leaves file.Template unchanged. Update then
					// falls back to the source structure.
					if ( fileNameTemp != null )
					{
						file.Template = fileNameTemp;
					}

					// Формируем местоположение файла-назначения
					file.Target = Path.ChangeExtension(
						dst.Path + "\\" + file.Name, ".xml");

					// Свойства нового файла
					file.TargetVersion = dst.Name;
					file.TargetCatalogType = "user";
				}
				else if ( file.Type == DatabaseType.E_MATERIALS )
				{
					// Файл-шаблон для обновления структуры уже ищется
					string fileNameTemp = dst.FindFile( file.Name );
					if ( fileNameTemp != null )
					{
						file.Template = fileNameTemp;
					}

					// Формируем местоположение файла-назначения
					file.Target = Path.ChangeExtension(
						dst.Path + "\\" + file.Name, ".xml");

					// Свойства нового файла
					file.TargetVersion = dst.Name;
					file.TargetCatalogType = "user";
				}
				else if ( file.Type == DatabaseType.E_REINFORCING_BARS )
				{
					// Файл-шаблон для обновления структуры уже ищется
					string fileNameTemp = dst.FindFile( file.Name );
					if ( fileNameTemp != null )
					{
						file.Template = fileNameTemp;
					}

					// Формируем местоположение файла-назначения
					file.Target = Path.ChangeExtension(
						dst.Path + "\\" + file.Name, ".xml");

					// Свойства нового файла
					file.TargetVersion = dst.Name;
					file.TargetCatalogType = "user";
				}
				else if ( file.Type == DatabaseType.E_WIRE_FABRICS )
				{
					// Файл-шаблон для обновления структуры уже ищется
					string fileNameTemp = dst.FindFile( "fabric_CEDLER.xml" );
					if ( fileNameTemp != null )
					{
						file.Template = fileNameTemp;
					}

					// Формируем местоположение файла-назначения
					file.Target = Path.ChangeExtension(
						dst.Path + "\\" + file.Name, ".xml");

					// Свойства нового файла
					file.TargetVersion = dst.Name;
					file.TargetCatalogType = "user";
				}
				else if ( file.Type == DatabaseType.E_UNKNOWN )
				{
					// Файл-шаблон для обновления структуры уже ищется
					string fileNameTemp = dst.FindFile( file.Name );
					if ( fileNameTemp != null )
					{
						file.Template = fileNameTemp;
					}

					// Формируем местоположение файла-назначения
					file.Target = Path.ChangeExtension(
						dst.Path + "\\" + file.Name, ".xml");

					// Свойства нового файла
					file.TargetVersion = dst.Name;
					file.TargetCatalogType = "user";
				}
			}

			// TargetPath is recorded on the source location after the per-file setup.
			src.TargetPath = dst.Path;

			log.End();

			// A destination without a path, such as Custom before one is typed, would put the
			// targets at the root of the drive.
			return ( src.Files.Count > 0 && dst.Path.Length > 0 );
		}

		/// <summary>
		/// The two databases are compared by the second column of the first row that the query
		/// returns for the given name. Temporary result tables are deleted after reading. If the
		/// source has no row or value, or the target no row, false is returned and the conversion
		/// is skipped.
		/// </summary>
		public static bool QueryValue( ref DbDatabase src, ref DbDatabase trg, string tableName, string fieldName )
		{
			string q = "SELECT * FROM "+tableName+" WHERE name == \"" + fieldName + "\"";
			string tbl = "";
			if ( src.Query( q, ref tbl ) )
			{
				DbTableRow row = src.TableData(tbl).Row(0);
				if ( row != null )
				{
					DbFieldValue fv = row.FieldByIndex(1);
					if ( fv != null )
					{
						string code = fv.Value.ToString();
						src.DeleteTable( tbl );

						if ( trg.Query( q, ref tbl ) )
						{
							DbTableRow row2 = trg.TableData(tbl).Row(0);
							string code2 = row2 != null ? row2.FieldByIndex(1).Value.ToString() : null;
							trg.DeleteTable( tbl );

							return ( code == code2 );
						}
					}
				}
			}
			return false;
		}

		// Выполняет обновление базы
		public static bool Update( ref Location.File file )
		{
			bool changed = false;

			log.Begin("Updating database: " + Path.GetFileName(file.Path));
			log.StoreMsg("Type: " + file.Type);
			log.StoreMsg("Source: " + file.Path);
			log.StoreMsg("Target: " + file.Target);
			log.StoreMsg("Template: " + file.Template);

			// Открываем исходный файл
			DbDatabase src = new DbDatabaseClass();
			src.Source.ForceXML = false;
			src.Source.SequentialAccess = false;
			src.Source.FilePath = file.Path;

			// Обработка вариантов
			bool enabled = true;

			// Проверка совпадения значений (Reinforcing Bars)
			if ( file.Type == DatabaseType.E_REINFORCING_BARS )
			{
				// Values are verified only when the target already exists. A newly created target
				// has nothing to conflict with.
				if (File.Exists(file.Target))
				{
					log.Begin("Verify values");

					DbDatabase trg = new DbDatabaseClass();
					trg.Source.ForceXML = false;
					trg.Source.SequentialAccess = false;
					trg.Source.FilePath = file.Target;

					bool exist = src.TableDescr("Info") != null;
					if (exist)
					{
						// Bars are merged only when hook length and the metric flag are equal in
						// both databases. Mixing rows with different units or hook rules would
						// corrupt the catalog.
						bool ok1 = QueryValue( ref src, ref trg, "info", "hooklen" );
						bool ok2 = QueryValue( ref src, ref trg, "info", "ismetric" );

						enabled = ok1 && ok2;
						log.StoreMsg("HookLen: " + ( ok1 ? "match" : "NOT match" ));
						log.StoreMsg("IsMetric: " + ( ok2 ? "match" : "NOT match" ));
					}

					// A source without an "Info" table cannot be verified, so the conversion is
					// skipped.
					enabled &= exist;
					if ( enabled == false )
					{
						if ( exist == false )
							log.StoreMsg("Table \"Info\" not found");
						log.StoreMsg("Database conversion SKIPPED");
					}

					System.Runtime.InteropServices.Marshal.ReleaseComObject(trg);
					trg = null;

					log.End();
				}
			}

			// Проверка совпадения значений (Wire Fabrics)
			else if ( file.Type == DatabaseType.E_WIRE_FABRICS )
			{
				if (File.Exists(file.Target))
				{
					log.Begin("Verify values");

					DbDatabase trg = new DbDatabaseClass();
					trg.Source.ForceXML = false;
					trg.Source.SequentialAccess = false;
					trg.Source.FilePath = file.Target;

					bool exist = src.TableDescr("Info") != null;
					if (exist)
					{
						// For fabrics, only the metric flag has to match.
						bool ok1 = QueryValue( ref src, ref trg, "info", "ismetric" );

						enabled = ok1;
						log.StoreMsg("IsMetric: " + ( ok1 ? "match" : "NOT match" ));
					}

					enabled &= exist;
					if ( enabled == false )
					{
						if ( exist == false )
							log.StoreMsg("Table \"Info\" not found");
						log.StoreMsg("Database conversion SKIPPED");
					}

					System.Runtime.InteropServices.Marshal.ReleaseComObject(trg);
					trg = null;

					log.End();
				}
			}

			// Начало обработки
			if ( enabled )
			{
				// Файл назначения
				DbDatabase dest = new DbDatabaseClass();

				// Если файл-назначение существует, то для обновления его не нужно создавать заново,
				// а достаточно открыть
				if ( File.Exists(file.Target) )
				{
					log.StoreMsg("Target file exists: " + file.Target);
					dest.Source.ForceXML = false;
					dest.Source.SequentialAccess = false;
					dest.Source.FilePath = file.Target;
				}

				// Если файла нет, то создаем его на основе шаблона для новой схемы,
				// а если шаблона нет, то при помощи обновляемой схемы
				else
				{
					// A newly created file always has to be saved, even if merging adds no rows.
					changed = true;
					log.StoreMsg("Creating target file: " + file.Target);
					dest.Create(file.Target);

					// The template's structure is preferred. Without a template, the source
					// supplies the tables and fields.
					if ( File.Exists(file.Template) )
					{
						log.StoreMsg("Template file exists: " + file.Template);
						DbDatabase templ = new DbDatabaseClass();
						templ.Source.ForceXML = false;
						templ.Source.SequentialAccess = false;
						templ.Source.FilePath = file.Template;

						changed |= Update( file.Type, ref dest, ref templ );

						System.Runtime.InteropServices.Marshal.ReleaseComObject(templ);
						templ = null;
					}
					else
					{
						log.StoreMsg("Template file does NOT exists: " + file.Template);
						log.StoreMsg("Using source file as a database structure template");
						changed |= Update( file.Type, ref dest, ref src );
					}


					// Дополнительные действия с заголовком
					// Чтение свойств профилей
					if ( file.Type == DatabaseType.E_PROFILES && Path.GetExtension(file.Path).ToLower() == ".mdb" )
					{
						log.Begin("Reading mdb properties");

						DAO.DBEngineClass engine = new DAO.DBEngineClass();
						DAO.Database db = engine.OpenDatabase(file.Path, 0, 0, "");
						for ( int i=0; i < db.Properties.Count; i++ )
						{
							switch ( db.Properties[i].Name.ToLower() )
							{
								case "catalog_name":
									dest.Header.Symbol = db.Properties[i].Value.ToString();
									log.StoreMsg("Header \"symbol\" found, value: " + dest.Header.Symbol );
									break;
								case "catalog_comment":
									dest.Header.Title = db.Properties[i].Value.ToString();
									log.StoreMsg("Header \"title\" found, value: " + dest.Header.Title );
									break;
								// Both "catalog_comment" and "title" set Title. Whichever of them
								// comes later in the property list wins.
								case "title":
									dest.Header.Title = db.Properties[i].Value.ToString();
									log.StoreMsg("Property \"title\" found, value: " + dest.Header.Title );
									break;
								case "unit_long":
									dest.Properties.UnitLong = db.Properties[i].Value.ToString();
									log.StoreMsg("Property \"unit_long\" found, value: " + dest.Properties.UnitLong );
									break;
								case "unit_sect":
									dest.Properties.UnitSect = db.Properties[i].Value.ToString();
									log.StoreMsg("Property \"unit_sect\" found, value: " + dest.Properties.UnitSect );
									break;
								case "unit_weight":
									dest.Properties.UnitWeight = db.Properties[i].Value.ToString();
									log.StoreMsg("Property \"unit_weight\" found, value: " + dest.Properties.UnitWeight );
									break;
								case "material":
									dest.Properties.Material = db.Properties[i].Value.ToString();
									log.StoreMsg("Property \"material\" found, value: " + dest.Properties.Material );
									break;
							}
						}
						db.Close();
						db = null;
						engine = null;

						log.End();
					}

					// Доп. атрибуты
					dest.Header.CatalogType = file.TargetCatalogType;
					// An empty symbol falls back to the source file name, for example
					// "ShaprofAmerican".
					if ( dest.Header.Symbol.Length == 0 )
					{
						dest.Header.Symbol = Path.GetFileNameWithoutExtension(file.Path);
					}
					// The version name is padded to four parts, so "2012" becomes "2012.0.0.0".
					dest.Header.Version = file.TargetVersion + ".0.0.0";
				}

				// Слияние
				changed |= Merge( file.Type, ref dest, ref src );

				// An existing target with no added rows is not rewritten.
				if ( changed )
				{
					// Сохраняем
					dest.Save(file.Target);
				}

				System.Runtime.InteropServices.Marshal.ReleaseComObject(dest);
				dest = null;
			}

			// Every COM object that was created is released explicitly, so the database files are
			// not kept open.
			System.Runtime.InteropServices.Marshal.ReleaseComObject(src);
			src = null;

			log.End();

			return changed;
		}

		// Обновляет структуру БД
		protected static bool Update( DatabaseType type, ref DbDatabase dest, ref DbDatabase templ )
		{
			bool ret = false;	// Возвращаемое значение

			log.Begin("Database structure update");
			for ( int k = 0; k < templ.TablesCount; k++ )
			{
				string tableName = templ.TableName(k);

				// Описатели записей
				DbTableDescr tdTempl = templ.TableDescrByName( tableName );
				DbTableDescr tdDest = dest.TableDescrByName( tableName );

				// Добавление таблицы, если нет
				if ( tdDest == null )
				{
					dest.CreateTable( tableName );
					tdDest = dest.TableDescrByName( tableName );
					log.StoreMsg("Table created: " + tableName);
				}

				// Добавляем записи, если нет
				for ( int i = 0; i < tdTempl.FieldsCount; i++ )
				{
					IDbFieldDescr fd = tdTempl.FieldByIndex(i);
					if ( tdDest.FieldByName(fd.Name) == null )
					{
						tdDest.CreateField( fd.Name, fd.Type );
						log.StoreMsg("Field created: " + fd.Name + ", " + fd.Type);
					}
				}
			}

			// Заполняем заголовок и свойства
			dest.Header.CatalogType = templ.Header.CatalogType;
			dest.Header.Symbol = templ.Header.Symbol;
			dest.Header.Version = templ.Header.Version;
			dest.Header.Category = templ.Header.Category;
			dest.Header.Title = templ.Header.Title;
			dest.Header.UnitsType = templ.Header.UnitsType;

			dest.Properties.Material = templ.Properties.Material;
			dest.Properties.Units = templ.Properties.Units;
			dest.Properties.UnitLong = templ.Properties.UnitLong;
			dest.Properties.UnitSect = templ.Properties.UnitSect;
			dest.Properties.UnitWeight = templ.Properties.UnitWeight;

			// Особенность некоторых категорий
			switch ( type )
			{
				case DatabaseType.E_REINFORCING_BARS:
					dest.Header.Category = "ReinforcingBars";
					ret = true;
					break;
				case DatabaseType.E_WIRE_FABRICS:
					dest.Header.Category = "WireFabrics";
					ret = true;
					break;
			}

			log.End();

			return ret;
		}

		// Присоединяет таблицу src к dst
		protected static void AppendTable( ref DbDatabase dst, ref DbDatabase src, string tableName )
		{
			// Обработка строк
			DbTableDescr tdSrc = src.TableDescr(tableName);
			DbTableDescr tdDst = dst.TableDescr(tableName);
			DbTableData tdtSrc = src.TableDataByName(tableName);
			DbTableData tdtDst = dst.TableDataByName(tableName);

			// Rows are appended unconditionally. The caller uses this only when the target table
			// is empty.
			int count = tdtSrc.RowsCount;
			for ( int k=0; k < count; k++ )
			{
				// Конкретная строка, которую сравниваем
				DbTableRow row1 = tdtSrc.Row(k);

				// Новая строка
				DbTableRow row2 = tdtDst.AddRow();

				// Обработка возможности почемы-ч ли разные поля
				for ( int m=0; m < row2.FieldsCount; m++ )
				{
					// Находим поле
					string fieldName = tdDst.FieldByIndex(m).Name;

					IDbFieldDescr row1Field = tdSrc.FieldByName(fieldName);
					// A target field that the source lacks keeps its default value in the new row.
					if ( row1Field != null )
					{
						row2.FieldByIndex(m).Value = row1.FieldByIndex(row1Field.Index).Value;
					}
				}
			}
		}

		// Ищет строки в приемнике аналогичные строке в источнике
		// Вернет индекс строки в приемнике при находке, иначе -1
		// columns - имена полей, по которым сравниваем, rows - номера строк-кандидатов
		protected static int FindRow( ref DbDatabase dst, ref DbTableRow srcRow, string tableName, List<string> columns, List<int> rows )
		{
			// tdDst supplies the field types so that memo fields can be normalised before
			// comparison.
			DbTableData tdtDst = dst.TableData( tableName );
			DbTableDescr tdDst = dst.TableDescr( tableName );

			// Числа строк, которые нужно сравнивать
			for ( int i=0; i < rows.Count; i++ )
			{
				int index = rows[i];

				// Сравниваемая строка dst
				DbTableRow row = tdtDst.Row( index );

				// Поиск первой строки, аналогичной row1 (ключу)
				// Сравниваем имя и размер - ключ. Если это
				// то же сообщение о том, что строки одинаковы
				// Данный метод менее надежен, чем сравнение всех полей, но
				// нужно учитывать, что некоторые таблицв могут быть изменены
				// и полная корректность достигнута не может быть
				int fieldsCount = columns.Count;
				for ( int j=0; j < columns.Count; j++ )
				{
					DbFieldValue f1 = srcRow.FieldByName( columns[j] );
					if ( f1 != null )
					{
						DbFieldValue f2 = row.FieldByName( columns[j] );
						string v1 = f1.Value.ToString();
						string v2 = f2.Value.ToString();

						// Устранение переносов строк
						if (tdDst.FieldByName(columns[j]).Type == FieldType.E_MEMO)
						{
							v1 = v1.Replace("\r", "");
							v1 = v1.Replace("\n", "");
							v2 = v2.Replace("\r", "");
							v2 = v2.Replace("\n", "");
						}

						// Сравнение значения
						if (v1 == v2)
						{
							fieldsCount--;
						}
						else
						{
							// The first differing column rejects this candidate, and the search
							// moves on to the next one.
							break;
						}
					}
				}

				// Совпадение
				if ( fieldsCount == 0 )
				{
					return index;
				}
			}

			return -1;
		}


		// Объединяет две таблицы. В случае, если таких строк не найдено, то данные добавляются
		protected static bool MergeTable( ref DbDatabase dst, ref DbDatabase src, string tableName, string[] key )
		{
			bool ret = false;

			log.Begin("Merging table");
			log.StoreMsg("Name: \"" + tableName + "\"");

			string keyStr = "[";
			for (int i = 0; i < key.Count(); i++)
			{
				keyStr += key[i];
				if ( ( i + 1 ) < key.Count() )
				{
					keyStr += ", ";
				}
			}
			keyStr += "]";
			log.StoreMsg("Search index: " + keyStr);

			DbTableData tdtDst = dst.TableData( tableName );
			DbTableDescr tdDst = dst.TableDescr( tableName );
			// The target is checked first. A table absent from the template structure is never
			// merged.
			if ( tdtDst == null || tdDst == null )
			{
				log.StoreMsg("No table in template structure - merging skipped");
				log.End();
				return false;
			}
			DbTableData tdtSrc = src.TableData( tableName );
			DbTableDescr tdSrc = src.TableDescr( tableName );
			if ( tdtSrc == null || tdSrc == null )
			{
				log.StoreMsg("No table in source database - merging skipped");
				log.End();
				return false;
			}

			// Проверка того, что таблица адекватна - в ней есть ключевые поля
			if (key.Count()>0)
			{
				bool hasKey = true;
				for ( int k=0; k < key.Count(); k++ )
				{
					hasKey &= ( tdDst.FieldByName( key[k] ) != null );
				}
				if ( !hasKey )
				{
					log.StoreMsg("Key not found - merging skipped");
					log.End();
					return false;
				}
			}

			// Отдаем предпочтение моментальному копированию
			if ( tdtDst.RowsCount == 0 )
			{
				if ( tdtSrc.RowsCount > 0 )
				{
					log.StoreMsg("Target table is empty, direct copy of data from source table");
					AppendTable( ref dst, ref src, tableName );
					ret = true;
				}
				else
				{
					log.StoreMsg("Target and source table are empty");
				}
			}
			else
			{
				List<int> rows = new List<int>();

				// Строка, которую будем сравнивать в таблице-приемнике
				DbTableRow row;

				// Набор полей, по которому будет идти сравнение
				List<string> fields = new List<string>();
				if ( key.Count() > 0 )
				{
					for (int i = 0; i < key.Count(); i++)
					{
						fields.Add(key[i]);
					}
				}
				else
				{
					for (int i = 0; i < tdDst.FieldsCount; i++)
					{
						fields.Add( tdDst.FieldByIndex(i).Name );
					}
				}

				// Предварительный индекс
				string findname = fields[0].ToLower();
				if ( findname == "id" && fields.Count > 1 )
				{
					findname = fields[1].ToLower();
				}

				// A source table without the lookup field cannot be matched against the target rows.
				if ( tdSrc.FieldByName( findname ) == null )
				{
					log.StoreMsg("Key not found - merging skipped");
					log.End();
					return false;
				}

				// Составление и формирование "индекса" приемника - константная выборка в память
				// Индекс сохраняется по имени в данном случае
				NamedDictionary idx = new NamedDictionary();
				// The index maps the lowercased value to a list of target row numbers. A name that
				// occurs several times keeps all of its rows, for example "w8x10" -> [3, 17].
				for ( int i = 0; i < tdtDst.RowsCount; i++ )
				{
					// The index is built once, before any rows are added. Rows appended later in
					// this call are never candidates, so duplicates inside the source are all
					// added.
					string str = tdtDst.Row(i).FieldByName(findname).Value.ToString().ToLower();
					if ( idx.Contains(str) )
					{
						idx[str].Add( i );
					}
					else
					{
						idx.Add( str, new List<int>() );
						idx[str].Add( i );
					}
				}

				// Сравнение строк
				for ( int i = 0; i < tdtSrc.RowsCount; i++ )
				{
					row = tdtSrc.Row(i);

					// В качестве идентификатора будет имя строки
					string name = row.FieldByName(findname).Value.ToString().ToLower();

					// Выборка кандидатов
					List<int> candidates = idx[name];
					if ( candidates != null )
					{
						// Полноценное сравнение
						int foundIndex = FindRow( ref dst, ref row,
							tableName, fields, candidates );

						// Добавление записи
						if ( foundIndex < 0 )
						{
							// Only the numbers of missing rows are gathered here. Adding is
							// deferred so that tdtDst does not change while it is being searched.
							rows.Add(i);
						}
					}
					else
					{
						rows.Add(i);
					}

					// Сообщение от GUI
					if (events != null)
						events.DoEvents();
				}
				log.StoreMsg("Total rows in source table: " + tdtSrc.RowsCount);
				log.StoreMsg("Total rows in target table: " + tdtDst.RowsCount);

				// Добавляем строки, которые не нашли
				if ( rows.Count > 0 )
				{
					for ( int k=0; k < rows.Count; k++ )
					{
						row = tdtSrc.Row( rows[k] );

						DbTableRow row2 = tdtDst.AddRow();

						// Формируем строку - копируем её
						string s = "Row added: {";
						int count = 0;
						// Values are copied by field name, not by position, because the source and
						// target layouts may differ. Target fields that the source lacks keep the
						// value of the new row.
						for ( int l=0; l < row2.FieldsCount; l++ )
						{
							string fieldName = tdDst.FieldByIndex(l).Name;
							fieldName = fieldName.ToLower();
							IDbFieldDescr fd1 = tdSrc.FieldByName( fieldName );
							if ( fd1 != null )
							{
								row2.FieldByIndex(l).Value =
									row.FieldByIndex( fd1.Index ).Value;
							}

							// Итоговая строка сообщения - для лога
							if ( fields.Contains( fieldName ) )
							{
								s += row2.FieldByIndex(l).Value.ToString();
								count++;

								// Запятые
								if ( count < fields.Count )
								{
									s += ", ";
								}
							}
						}
						s += "}";
						log.StoreMsg(s);
					}
					// True means the target changed and must be saved.
					ret = true;
				}
				log.StoreMsg("Total rows added: " + rows.Count);
			}

			log.End();

			return ret;
		}

		// Объединяет две таблицы
		protected static bool Merge( DatabaseType type, ref DbDatabase target, ref DbDatabase source )
		{
			bool ret = false;

			log.Begin("Mergin database data");
			log.StoreMsg("Source database: " + source.Source.FilePath);
			log.StoreMsg("Target database: " + target.Source.FilePath);
			switch ( type )
			{
				case DatabaseType.E_PROFILES:
					ret |= MergeProfiles( ref target, ref source );
					break;

				case DatabaseType.E_MATERIALS:
					ret |= MergeMaterials( ref target, ref source );
					break;

				case DatabaseType.E_REINFORCING_BARS:
					ret |= MergeReinforcingBars( ref target, ref source );
					break;

				case DatabaseType.E_WIRE_FABRICS:
					ret |= MergeWireFabrics( ref target, ref source );
					break;
			}
			log.End();

			return ret;
		}

		// Слияние профилей
		protected static bool MergeProfiles( ref DbDatabase target, ref DbDatabase source )
		{
			bool ret = false;
			// Profiles are identified by their name plus three dimensions. Two shapes with the
			// same name but different sizes are both kept.
			string[]	keyDef = new string[] {},
					keyShape = new string[] { "name", "dim1", "dim2", "dim3" };
			string[] 	headExcl = new string[] { "header", "properties" };
			for ( int i = 0; i < source.TablesCount; i ++ )
			{
				string tableName = source.TableName(i);
				tableName = tableName.ToLower();
				if ( !headExcl.Contains(tableName) )
				{
					if ( tableName == "shape" )
					{
						ret |= MergeTable( ref target, ref source, tableName, keyShape );
					}
					else
					{
						ret |= MergeTable( ref target, ref source, tableName, keyDef );
					}
				}
			}

			return ret;
		}

		// Слияние материала
		protected static bool MergeMaterials( ref DbDatabase target, ref DbDatabase source )
		{
			bool ret = false;
			string[]	keyDef = new string[] {};
			string[]	keyMaterials = new string[] { "name" };
			string[] 	headExcl = new string[] { "header", "properties" };
			for ( int i = 0; i < source.TablesCount; i ++ )
			{
				string tableName = source.TableName(i);
				tableName = tableName.ToLower();
				if ( !headExcl.Contains(tableName) )
				{
					if ( tableName == "materials" )
					{
						ret |= MergeTable( ref target, ref source, tableName, keyMaterials );
					}
					else
					{
						ret |= MergeTable( ref target, ref source, tableName, keyDef );
					}
				}
			}

			return ret;
		}

		// Слияние прутьев
		protected static bool MergeReinforcingBars( ref DbDatabase target, ref DbDatabase source )
		{
			// Bar rows count as duplicates only when both steel and diameter match. The same key
			// is used for "bardef" and "bardata", so both tables must carry these two fields, or
			// MergeTable skips them.
			bool ret = false;
			string[]	keyDef = new string[] {};
			string[]	keyReinforcingBars = new string[] { "steel", "diameter" };
			string[] 	headExcl = new string[] { "header", "properties" };
			for ( int i = 0; i < source.TablesCount; i ++ )
			{
				string tableName = source.TableName(i);
				tableName = tableName.ToLower();
				if ( !headExcl.Contains(tableName) )
				{
					if ( tableName == "bardef" || tableName == "bardata" )
					{
						ret |= MergeTable( ref target, ref source, tableName, keyReinforcingBars );
					}
					else
					{
						ret |= MergeTable( ref target, ref source, tableName, keyDef );
					}
				}
			}

			return ret;
		}

		// Слияние сеток
		protected static bool MergeWireFabrics( ref DbDatabase target, ref DbDatabase source )
		{
			bool ret = false;
			string[]	keyDef = new string[] {};
			string[]	keyFabrics = new string[] { "name" };
			string[] 	headExcl = new string[] { "header", "properties" };
			for ( int i = 0; i < source.TablesCount; i ++ )
			{
				string tableName = source.TableName(i);
				tableName = tableName.ToLower();
				if ( !headExcl.Contains(tableName) )
				{
					if ( tableName == "reinforcing net" )
					{
						ret |= MergeTable( ref target, ref source, tableName, keyFabrics );
					}
					else
					{
						ret |= MergeTable( ref target, ref source, tableName, keyDef );
					}
				}
			}

			return ret;
		}
	}
}
