/*
 * xUnit tests drive the compile service end to end against the file-backed platform. They seed its
 * JSON tables, compile routing business data and read the saved documents and DLLs back. Each test
 * then loads the compiled assembly and runs its one RoutingRunItem subclass. The constructor gives
 * each test instance its own copy of the platform-data fixtures in a new temp folder, so tables
 * written by one test do not reach another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Web.Script.Serialization;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EDS.ExcelAddIn.Business.RunItemBase;
using Jalnovik.EDS.ExcelAddIn.Business.Routing;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Core.RestClientPoxy;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Jalnovik.EPD.CompileService;
using Velririx.EDS.EPD.File.Data;
using Velririx.EDS.ExcelAddIn.DataCache;
using Velririx.EDS.Services.PlatformClient;
using Xunit;

namespace Tests
{
    public class CompileServiceTests
    {
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public CompileServiceTests()
        {
            // xUnit builds a new instance for each test, so each test gets a fresh folder named by
            // a new GUID.
            Directory.CreateDirectory(this.folder);
            foreach (var file in Directory.GetFiles("platform-data"))
            {
                File.Copy(file, Path.Combine(this.folder, Path.GetFileName(file)));
            }
            DBServiceClient.Instance.DataFolder = this.folder;
            // The checkout test's expected message names admin, the user that this session id
            // resolves to.
            Session.SessionId = "compile-service";
        }

        private Dictionary<string, object> Business()
        {
            // The same example file holds the request fields at the top level and the business
            // rows under "Business".
            return (Dictionary<string, object>)this.serializer.Deserialize<Dictionary<string, object>>(File.ReadAllText("example/routing.json"))["Business"];
        }

        /// <summary>
        /// By default the file type is Routing (1) and LogicBlock is null.
        /// </summary>
        private List<string> Compile(Dictionary<string, object> business, bool? logicBlock = null, int fileType = (int)FileTypeFlag.Routing)
        {
            var request = this.serializer.Deserialize<ExcelFileInfo>(File.ReadAllText("example/routing.json"));
            request.FileType = fileType;
            request.BusinessData = Encoding.UTF8.GetBytes(this.serializer.Serialize(business));
            request.LogicBlock = logicBlock;
            return new CompileService().CompileBussinessData(request);
        }

        private T Table<T>(string name)
        {
            return this.serializer.Deserialize<T>(File.ReadAllText(Path.Combine(this.folder, name + ".json")));
        }

        /// <summary>
        /// The calls run in this order: inputs first, then internal parameters, then PN from the
        /// part number, and finally sub-part selection, which fills Bom.
        /// </summary>
        private RoutingRunItem Run(Type type, string partNumber, double h, string carType)
        {
            var item = (RoutingRunItem)Activator.CreateInstance(type);
            item.SetInputParameter("H", h);
            item.SetInputParameter("Type", carType);
            item.PartNumber = partNumber;
            item.ComputeInternalPara();
            item.ComputePNO();
            item.SelectSubPart();
            return item;
        }

        [Fact]
        public void GetMathParamAnswersTheVariablesOfEachFormula()
        {
            var answer = new CompileService().GetMathParam(File.ReadAllText("example/formulas.json"));

            // Each formula id maps to the variable names in its formula; formula "3" uses none.
            Assert.Equal(new[] { "H", "W" }, answer["1"]);
            Assert.Equal(new[] { "H", "Speed" }, answer["2"]);
            Assert.Empty(answer["3"]);
            // The tokenizer labels each token, keeps a quoted string with its space as one token,
            // and reads "H_1" as a single variable.
            var tokens = new ExpressionTokenizer().Parser("Max(H_1,2.5)&\"a b\"");
            Assert.Equal("Function:Max Operator:( Variable:H_1 Operator:, Number:2.5 Operator:) Operator:& String:\"a b\"",
                string.Join(" ", tokens.Select(o => o.Key + ":" + o.Value)));
        }

        [Fact]
        public void CompiledRoutingComputesPartNumberParametersAndRoutingRows()
        {
            // A successful compile answers a single "Success" message.
            Assert.Equal(new[] { "Success" }, this.Compile(this.Business()));

            string saved = Encoding.UTF8.GetString(this.Table<Dictionary<string, ExcelFileInfo>>("documents").Values.Single().BusinessData);
            // The parameters of all results are saved as one comma-joined string in a one-element
            // array.
            Assert.Contains("\"ValueParams\":[\"H,Speed,Type\"]", saved);
            // Single() requires exactly one saved DLL and exactly one RoutingRunItem subclass in
            // it.
            var type = Assembly.Load(this.Table<List<EpdDllInfoDto>>("dlls").Single().DllFile).GetTypes().Single(o => o.IsSubclassOf(typeof(RoutingRunItem)));
            var first = this.Run(type, "RT100-02", 1200, "A");
            // PN is the text after the dash, so "RT100-02" gives "02".
            Assert.Equal("02", first.PN);
            // Weight is half of Load in both runs: 2402.5 / 2 = 1201.25 here, and 801.5 / 2 =
            // 400.75 below.
            Assert.Equal(new Dictionary<string, object> { { "Speed", 2.5 }, { "Load", 2402.5 }, { "Weight", 1201.25 } }, first.GetOutputPropertyList());
            Assert.Equal("Bend Paint", string.Join(" ", first.Bom.Select(o => o["Operation"])));
            var second = this.Run(type, "RT100-01", 800, "B");
            Assert.Equal("01", second.PN);
            // The values come in this order: the inputs H and Type, then Speed, Load and Weight.
            Assert.Equal(new object[] { 800.0, "B", 1.5, 801.5, 400.75 }, second.AllParaList.Values);
            Assert.Equal("Cut 800 Weld 801.5", string.Join(" ", second.Bom.Select(o => o["Operation"] + " " + o["Time"])));
            Assert.Equal("Drill Pack", string.Join(" ", this.Run(type, "RT100-02", 1800, "B").Bom.Select(o => o["Operation"])));
            // When no routing condition matches, Bom is left empty and nothing is thrown.
            Assert.Empty(this.Run(type, "RT100-02", 1800, "A").Bom);

            var unknown = (RoutingRunItem)Activator.CreateInstance(type);
            unknown.PartNumber = "RT100-09";
            unknown.ComputePNO();
            // A part number that matches no routing table gives an empty PN, and sub-part
            // selection then throws.
            Assert.Equal("", unknown.PN);
            Assert.Equal("UNSTANDARD_PARTNO_NOMATCH", Assert.Throws<Exception>(() => unknown.SelectSubPart()).Message);
        }

        [Fact]
        public void CompileAnswersTheErrorsItChecks()
        {
            var business = this.Business();
            business.Remove("Routing_Title");
            // Removing the title range makes the compile answer one message containing the
            // title-range text.
            Assert.Contains("The title range is empty: check the data of the title range.", this.Compile(business).Single());

            business = this.Business();
            ((Dictionary<string, object>)((System.Collections.IList)business["Routing_Title"])[0])["DocumentNo"] = " ";
            Assert.Contains("The document no. of the title range can not be empty.", this.Compile(business).Single());

            // The checkout is now held by "other", so a normal compile answers the message with a
            // re-checkout note.
            File.WriteAllText(Path.Combine(this.folder, "checkouts.json"), "{ \"PC001|RT100|1|Routing|F1|0\": \"other\" }");
            Assert.Equal(new[] { "RT100 is not checked out by admin  请重新签出保存！" }, this.Compile(this.Business()));
            // With logicBlock true, the same compile succeeds despite the checkout.
            Assert.Equal(new[] { "Success" }, this.Compile(this.Business(), true));
            var type = Assembly.Load(this.Table<List<EpdDllInfoDto>>("dlls").Single().DllFile).GetTypes().Single(o => o.IsSubclassOf(typeof(RoutingRunItem)));
            Assert.True(((RoutingRunItem)Activator.CreateInstance(type)).IsBlock);
            // The ranges table has no layout for file type 2, so the compile answers a message and
            // does not throw.
            Assert.Equal(new[] { "没找到文件类型 2 的区域配置" }, this.Compile(this.Business(), null, 2));

            var otherType = new RoutingCompileManager(new RoutingDbDataSaver()) { CurrentFileType = (FileTypeFlag)0 };
            // File type 0 has no handling, so DealCurrentFileType throws.
            Assert.Throws<Exception>(() => otherType.DealCurrentFileType());
        }

        [Fact]
        public void RoutingDocumentIsKeptInAFile()
        {
            // The key follows the format "fileType_language", here file type 1 with en_US.
            var ranges = this.Table<Dictionary<string, List<EpdRangeInfoDto>>>("ranges")["1_en_US"];
            FileData.Instance.RangeConfigInfoCollections = ranges.ToDictionary(o => o.RangeFullInfo.Name);
            // The cache is a static singleton, so rows left from other tests must be cleared
            // before loading this business data.
            CommonDataCache.Instance().ClearAll();
            foreach (var range in this.Business())
            {
                CommonDataCache.Instance().AddCache(range.Key, range.Value);
            }
            var routing = new RoutingEntity();
            routing.ReaderTest();
            string file = Path.Combine(this.folder, "routing.bin");

            routing.Serialize(file);
            var back = routing.Deserialize(file);

            // Comparing the JSON of both objects checks the whole object graph, not just
            // references.
            Assert.Equal(this.serializer.Serialize(routing), this.serializer.Serialize(back));
            Assert.Equal("RT100", back.Title.DocumentNo);
            // Overwriting the file with another object's data makes reading it back as a routing
            // entity throw.
            ReaderHelper.Serialize(file, new StringBuilder("RT100"));
            Assert.Throws<SerializationException>(() => routing.Deserialize(file));
            Assert.Equal(3, back.InternalParameters.Count);
            Assert.Equal("Speed", back.XyTableEntities[0].YParameter);
            Assert.Equal("Weight", back.FormulaList[1].PropertyName);
            var sub = back.RoutingTableList[1].SubRoutingTableList[1];
            Assert.Equal(new[] { 24, 25, 24, 25 }, new[] { sub.RowRange.X, sub.RowRange.Y, sub.PartDetailInfoList[0].RowRange.X, sub.PartDetailInfoList[1].RowRange.X });
            Assert.Equal("Drill", sub.PartDetailInfoList[0].Data["Operation"]);
        }
    }
}
