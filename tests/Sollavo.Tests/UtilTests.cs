/*
 * Checks the shared utility library: enum parsing and description attributes, and XML-serialised
 * settings classes. It also covers finding the environment identification file by walking up from
 * a folder, the spreadsheet wrapper over NPOI's .xls workbook, the service exception types, and
 * the numeric and array extensions. Inputs are built in memory or in unique temp folders that are
 * deleted afterwards. The workbook tests reopen the saved file with NPOI to check what was
 * actually written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Sollavo.LorvaLio.Exceptions;
using Sollavo.Util.Configuration;
using Sollavo.Util.Enums;
using Sollavo.Util.Excel;
using Sollavo.Util.Exceptions;
using Sollavo.Util.Extensions;
using Sollavo.Util.Web.AutoProxy;
using Xunit;

namespace Sollavo.Tests
{
    /// <summary>
    /// Red carries two descriptions told apart by their second argument, Green one without it, and
    /// Blue none. This lets GetEnumDesc be checked for picking by index, for falling back to the
    /// index-less description (Green at 5 gives Leaf) and for falling back to the member name.
    /// </summary>
    public enum Colour
    {
        [Sollavo.Util.Enums.Description("Crimson", 1)]
        [Sollavo.Util.Enums.Description("Red", 0)]
        Red,
        [Sollavo.Util.Enums.Description("Leaf")]
        Green,
        Blue
    }

    /// <summary>
    /// Small and Little share the value 1, so parsing either name yields 1; Large follows as 2.
    /// </summary>
    public enum Size
    {
        Small = 1,
        Little = 1,
        Large
    }

    public class UtilTests
    {
        [Fact]
        public void EnumsAreParsedAndDescribed()
        {
            // Parsing ignores case. An unknown name makes TryParse return false and Parse throw
            // KeyNotFoundException.
            Assert.Equal(Colour.Green, EnumParser<Colour>.Parse("GREEN"));
            Colour value;
            Assert.False(EnumParser<Colour>.TryParse("Purple", out value));
            Assert.Throws<KeyNotFoundException>(() => EnumParser<Colour>.Parse("Purple"));
            Assert.Equal(Size.Little, EnumParser<Size>.Parse("little"));
            Assert.Equal(Size.Large, EnumParser<Size>.Parse("Large"));

            Assert.Equal("Red", EnumUtil.GetEnumDesc(Colour.Red));
            Assert.Equal("Crimson", EnumUtil.GetEnumDesc(Colour.Red, 1));
            Assert.Equal("Leaf", EnumUtil.GetEnumDesc(Colour.Green, 5));
            Assert.Equal("Blue", EnumUtil.GetEnumDesc(Colour.Blue));
            Assert.Equal(Colour.Green, EnumUtil.GetEnumValue<Colour>("Leaf"));
            Assert.Equal(Colour.Red, EnumUtil.GetEnumValue<Colour>("Crimson", 1));
            // int is not an enum type, so GetEnumValue rejects it with ArgumentException.
            Assert.Throws<ArgumentException>(() => EnumUtil.GetEnumValue<int>("1"));
        }

        [Fact]
        public void DailyFundSettingsAreReadFromXml()
        {
            // DateRangeChunk is given as 0 but read back as 1, and the lower-case range name comes
            // back as Three Months, so both are expected to be adjusted while deserialising. A
            // fresh instance defaults to a One Day duration.
            string xml = "<DailyFundSettings><IsEnabled>true</IsEnabled><DateRangeChunk>0</DateRangeChunk>" +
                         "<Parallelism>4</Parallelism><DailyFundDateRange>three months</DailyFundDateRange></DailyFundSettings>";
            DailyFundSettings settings = (DailyFundSettings)new XmlSerializer(typeof(DailyFundSettings)).Deserialize(new StringReader(xml));
            Assert.True(settings.IsEnabled);
            Assert.Equal(1, settings.DateRangeChunk);
            Assert.Equal(4, settings.Parallelism);
            Assert.Equal("Three Months", settings.DailyFundDateRangeName);
            Assert.Equal("One Day", new DailyFundSettings().Duration.Name);

            // Lookup is case-sensitive: x maps to y while X gives null. A mapper with no maps
            // returns an empty string instead.
            string mapper = "<CharacteristicMapper SourceCharacateristicName='a' TargetCharacateristicName='b' IsEnabled='true'>" +
                            "<Maps><Map OldValue='x' NewValue='y' /></Maps></CharacteristicMapper>";
            CharacteristicMapper map = (CharacteristicMapper)new XmlSerializer(typeof(CharacteristicMapper)).Deserialize(new StringReader(mapper));
            Assert.Equal("y", map.GetMappedValue("x"));
            Assert.Null(map.GetMappedValue("X"));
            Assert.Equal(string.Empty, new CharacteristicMapper().GetMappedValue("x"));

            // Repeated DefaultPermissions elements collect into DefaultPermissionList in document
            // order.
            string app = "<ApplicationConfig><DefaultPermissions>read</DefaultPermissions><DefaultPermissions>write</DefaultPermissions>" +
                         "<Abbreviation>TV</Abbreviation></ApplicationConfig>";
            ApplicationConfig config = (ApplicationConfig)new XmlSerializer(typeof(ApplicationConfig)).Deserialize(new StringReader(app));
            Assert.Equal(new[] { "read", "write" }, config.DefaultPermissionList);
            Assert.Equal("TV", config.Abbreviation);
        }

        [Fact]
        public void EnvironmentFileIsFoundUpwardAndMissedAtTheTop()
        {
            // app sits two levels below top, so finding the identification file means walking up
            // through web to top.
            string top = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string app = Path.Combine(top, "web", "bin");
            Directory.CreateDirectory(app);
            try
            {
                // Before the file exists the walk finds nothing and throws. Once it exists,
                // passing top and app finds it, while passing app alone is expected to miss it.
                Assert.Throws<EnvironmentConfigException>(() => EnvironmentConfigHelper.InitialiseEnvironmentConfig(top, app));
                File.WriteAllText(Path.Combine(top, "EnvironmentIdentificationConfig.xml"),
                    "<EnvironmentIdentificationConfig><EnvironmentConfigPathSystemVariable>TV_CONFIG</EnvironmentConfigPathSystemVariable>" +
                    "<EnvironmentNamespace>Test</EnvironmentNamespace></EnvironmentIdentificationConfig>");
                // The third argument sets the namespace to tenant in place of the file's Test
                // value, while the variable name still comes from the file.
                EnvironmentConfigHelper.InitialiseEnvironmentConfig(top, app, "tenant");
                Assert.Equal("TV_CONFIG", ConfigEnvironment.Instance.IdentificationConfig.EnvironmentConfigPathSystemVariable);
                Assert.Equal("tenant", ConfigEnvironment.Instance.EnvironmentNamespace);
                Assert.Throws<EnvironmentConfigException>(() => EnvironmentConfigHelper.InitialiseEnvironmentConfig(app));
            }
            finally
            {
                Directory.Delete(top, true);
            }
        }

        [Fact]
        public void WorkbookIsWrittenFormattedAndSaved()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string template = Path.Combine(folder, "template.xls");
                // The template has one sheet and a workbook-level name pointing at B2 of Data, so
                // writing through a name can be checked.
                HSSFWorkbook book = new HSSFWorkbook();
                book.CreateSheet("Data");
                IName name = book.CreateName();
                name.NameName = "Total";
                name.RefersToFormula = "Data!$B$2";
                using (FileStream stream = File.Create(template)) book.Write(stream);

                IExcelInterface excel = ExcelFactory.GetInstance().CreateSpreadsheetFromTemplate(template);
                // Row and column indexes are zero-based here, while the letter overload takes a
                // one-based row. Fund therefore lands in A2, and the Total name writes 12.5 into
                // B2.
                excel.SetRowValues("Data", 0, new List<string> { "Name", "Value" });
                excel.SetCellValue("Data", "A", 2, "Fund");
                excel.SetCellValue("Total", 12.5);
                excel.SetCellFontWeight("Data", 0, 0, true);
                excel.SetFormat("Data", "B2", "0.00");
                // Inserting a column on row 0 moves Name and Value one cell right: Name ends in B1
                // still bold, and x takes A1. Row 1 gets no value, so B2 keeps 12.5 and its
                // format.
                excel.SetColumnValues("Data", 0, new List<string> { "x" }, 0, true);
                excel.FreezeHeader("Data");
                excel.CreateWorksheet("Extra");
                excel.DeleteWorksheet("Extra");
                // 65536 is the row limit of the .xls format the template uses.
                Assert.Equal(65536, excel.MaxRows);
                // An unknown sheet and an unknown name both surface as ExcelException.
                Assert.Throws<ExcelException>(() => excel.SetCellValue("Missing", 0, 0, "v"));
                Assert.Throws<ExcelException>(() => excel.SetCellValue("NoSuchName", 1));
                string saved = Path.Combine(folder, "out.xls");
                excel.Save(saved);

                using (FileStream stream = File.OpenRead(saved))
                {
                    HSSFWorkbook read = new HSSFWorkbook(stream);
                    // Creating and then deleting Extra leaves only Data.
                    Assert.Equal(1, read.NumberOfSheets);
                    ISheet sheet = read.GetSheet("Data");
                    Assert.Equal("x", sheet.GetRow(0).GetCell(0).StringCellValue);
                    Assert.Equal("Name", sheet.GetRow(0).GetCell(1).StringCellValue);
                    Assert.True(sheet.GetRow(0).GetCell(1).CellStyle.GetFont(read).IsBold);
                    Assert.Equal("Fund", sheet.GetRow(1).GetCell(0).StringCellValue);
                    Assert.Equal(12.5, sheet.GetRow(1).GetCell(1).NumericCellValue);
                    Assert.Equal("0.00", sheet.GetRow(1).GetCell(1).CellStyle.GetDataFormatString());
                    // FreezeHeader froze the first row, so the horizontal split sits at 1.
                    Assert.Equal(1, sheet.PaneInformation.HorizontalSplitPosition);
                }
                Assert.Throws<ExcelException>(() => ExcelFactory.GetInstance().CreateSpreadsheetFromTemplate(Path.Combine(folder, "none.xls")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ColumnInsertShiftsEachRowThatGetsAValue()
        {
            string saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
            IExcelInterface excel = ExcelFactory.GetInstance().CreateNewSpreadsheet();
            // Rows 7 and 8 start with two cells and one cell. The insert from row 7 shifts each of
            // them by one column, giving n1, p, q and n2, r.
            excel.SetRowValues("Sheet1", 7, new List<string> { "p", "q" });
            excel.SetRowValues("Sheet1", 8, new List<string> { "r" });
            excel.SetColumnValues("Sheet1", 0, new List<string> { "n1", "n2" }, 7, true);
            excel.Save(saved);
            using (FileStream stream = File.OpenRead(saved))
            {
                ISheet sheet = new HSSFWorkbook(stream).GetSheet("Sheet1");
                // Reads a row as an array up to LastCellNum, with null for any missing cell.
                Func<int, string[]> row = index => Enumerable.Range(0, sheet.GetRow(index).LastCellNum).Select(column => sheet.GetRow(index).GetCell(column)?.StringCellValue).ToArray();
                Assert.Equal(new[] { "n1", "p", "q" }, row(7));
                Assert.Equal(new[] { "n2", "r" }, row(8));
            }
            File.Delete(saved);
        }

        [Fact]
        public void ServiceExceptionKeepsTaggedAndFriendlyMessages()
        {
            // The message arrives HTML-escaped. It is expected unescaped in Message, with the
            // client-friendly tag recognised and the friendly text taken from between the
            // ServiceException tags, the doubled full stop cut to one.
            ServiceException tagged = new ServiceException("&lt;isClientFriendly&gt;&lt;ServiceException&gt;Bad input..&lt;/ServiceException&gt;");
            Assert.True(tagged.IsClientFriendly);
            Assert.Equal("Bad input.", tagged.FriendlyMessage);
            Assert.Equal("<isClientFriendly><ServiceException>Bad input.</ServiceException>", tagged.Message);

            // Without the tag and with false as the third argument the message is not client
            // friendly. The info text names the inner exception's type, and the HTML form ends
            // lines with <br />.
            ServiceException plain = new ServiceException("Failed", new InvalidOperationException("inner"), false);
            Assert.False(plain.IsClientFriendly);
            Assert.Contains("[System.InvalidOperationException]", plain.getInfoText());
            Assert.Contains("Message: inner<br />", plain.getInfoHTML());

            // A second argument sets Type to javaScriptCall, while the one-argument form gives
            // none. The binary round trip checks that StringType and Type both survive
            // serialisation.
            UserVisibleException visible = new UserVisibleException("Shown", "close()");
            Assert.True(visible.IsClientFriendly);
            Assert.Equal(UserVisibleExceptionType.javaScriptCall, visible.Type);
            Assert.Equal(UserVisibleExceptionType.none, new UserVisibleException("Shown").Type);
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, new UserVisibleException("Shown", "close()"));
                stream.Position = 0;
                UserVisibleException copy = (UserVisibleException)new BinaryFormatter().Deserialize(stream);
                Assert.Equal("close()", copy.StringType);
                Assert.Equal(UserVisibleExceptionType.javaScriptCall, copy.Type);
            }

            // Each exception type carries a fixed code: 6 for a failed login and 10 for an expired
            // password.
            Assert.Equal(6, new AuthenticationException().ExceptionCode);
            Assert.Equal("Incorrect login details supplied", new AuthenticationException().Message);
            Assert.Equal(10, new PasswordExpiredException("expired").ExceptionCode);
            Exception cause = new IOException();
            Assert.Same(cause, new AutoProxyException("pac", cause).InnerException);
        }

        [Fact]
        public void TypeExtensionsWork()
        {
            // NumOfDigits counts 0 as one digit. Between includes its bounds unless the third
            // argument is false, which puts 10 outside 1 to 10.
            Assert.Equal(5, 12345.NumOfDigits());
            Assert.Equal(1, 0.NumOfDigits());
            Assert.True(5.Between(1, 10));
            Assert.False(10.Between(1, 10, false));
            // Truncate cuts 3.789 to 3.78 without rounding up, and Round is expected to give 0.12
            // for 0.125.
            Assert.Equal(3.78f, 3.789f.Truncate(2));
            Assert.Equal(4, 123.45f.GetDecimalDigits());
            Assert.Equal(0.12f, 0.125f.Round(2));
            // Prepend and Append return arrays with the item added at the front or back; Append
            // rejects a null array.
            Assert.Equal(new[] { "a", "b", "c" }, TypeExtensions.Append(TypeExtensions.Prepend(new[] { "b" }, "a"), "c"));
            Assert.Throws<ArgumentNullException>(() => TypeExtensions.Append(null, "a"));
            Assert.True(new int[0].IsEmpty());
            Assert.True(2.In(1, 2));
            // NotIn treats a null list as holding nothing, so any value is outside it, and
            // EmptyIfNull turns a null array into an empty one.
            Assert.True(2.NotIn((int[])null));
            Assert.Empty(((string[])null).EmptyIfNull());
        }
    }
}
