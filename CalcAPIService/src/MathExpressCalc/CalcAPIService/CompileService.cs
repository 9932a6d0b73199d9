/*
 * Compiles a routing document's business data on the server side and extracts the input variables
 * of formulas written either as MathML or as plain expressions. CompileBussinessData unpacks the
 * file info and calls CompileDll. Under a lock shared by every instance, CompileDll refills the
 * shared data cache from the business data and computes each formula's parameters there. It then
 * saves the file info, expands the per-branch ranges and sets up the editor through BuildEditor.
 * Finally it runs the routing compile manager and saves its output. CompileDll and its helpers
 * share state through the cache and FileData singletons, so a call must run from cache clearing to
 * saving without another call in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Velririx.EDS.EPD.File.Data;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.ExcelAddIn.DataCache;
using System.Web.Script.Serialization;

using System.Text;
using System.Xml.Linq;
using MathMLToCSharp;
using MathMLToCSharp.Entities;
using Velririx.EDS.Services.PlatformClient;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EDS.ExcelAddIn.Business.RunItemBase;

namespace Jalnovik.EPD.CompileService
{
    public class CompileService
    {
        /// <summary>
        /// Returns the parsed element only when the text starts with "&lt;", is well-formed XML and
        /// has a root whose local name is "math" in any letter case. Any other input, including a
        /// parse error, gives null, and ParseFormulaExp treats null as plain expression text.
        /// </summary>
        private XElement ParseEquation(string formula)
        {
            if(string.IsNullOrEmpty(formula) || !formula.StartsWith("<"))
                return null;
            try
            {
                var eqXml = XElement.Parse(formula);
                if (eqXml.Name.LocalName.ToLower() == "math")
                    return eqXml;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// 从公式表中提取各个公式的输入参数
        /// </summary>
        /// <param name="json">公式表</param>
        /// <returns></returns>
        public IDictionary<string, List<string>> GetMathParam(string json)
        {
            // MaxJsonLength is raised to int.MaxValue so a large formula table is not rejected for
            // its size.
            var javaScriptSerializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            // The "as" cast turns a result that is not a formula list into null, and the overload
            // below then returns null.
            var dto = javaScriptSerializer.Deserialize(json, typeof(List<EpdMathFormula>)) as IList<EpdMathFormula>;
            return GetMathParam(dto);
        }

        /// <summary>
        /// 从公式表中提取各个公式的输入参数
        /// </summary>
        /// <param name="mathEquations">公式表</param>
        /// <returns></returns>
        public IDictionary<string, List<string>> GetMathParam(IList<EpdMathFormula> mathEquations)
        {
            // A null table gives null rather than an empty dictionary.
            if (mathEquations == null) return null;
            var rs = new Dictionary<string, List<string>>();
            // Keys are the formula Ids as text, so a duplicate Id overwrites the earlier entry. An
            // empty or null MathMl maps to an empty list.
            foreach (var i in mathEquations)
            {
                rs[i.Id.ToString()] = ParseFormulaExp(i.MathMl).ToList();
            }
            return rs;
        }

        /// <summary>
        /// 获取MathML公式的输入变量列表
        /// </summary>
        /// <param name="mathML">MathML公式</param>
        /// <returns>输入变量列表</returns>
        private List<string> getMathParam(string mathML)
        {
            // Null here means the text is not MathML, so the method returns null and the caller
            // falls back to the expression tokenizer.
            var doc = ParseEquation(mathML);
            if (doc != null)
            {
                MathMLToCSharp.Entities.Math math = Parser.Parse(doc);
                StringBuilder sbexp = new StringBuilder();
                // Visiting the parsed tree collects every variable it meets into the context's
                // Vars, and only those names are returned.
                BuildContext iBuildContext = new BuildContext();
                ((IBuildable)math).Visit(sbexp, iBuildContext);
                return iBuildContext.Vars.ToList();
            }
            return null;
        }

        /// <summary>
        /// Deserializes the JSON file info and compiles it through the overload below.
        /// </summary>
        public List<string> CompileBussinessData(string json)
        {
            var excelInfo = SerializationHelper.DeserializeJson<ExcelFileInfo>(json);
            return CompileBussinessData(excelInfo);
        }

        public List<string> CompileBussinessData(ExcelFileInfo excelInfo)
        {
            var errs = CompileDll(excelInfo.BusinessData, excelInfo.FileType,
              excelInfo.PCNo, excelInfo.ChildCop, excelInfo.DrawingNumber, excelInfo.IsChildPartNo, excelInfo.DocumentType, excelInfo.LogicBlock);
            // An empty error list is replaced by a single "Success" entry, so callers always get
            // at least one message back.
            if (!errs.Any()) errs.Add("Success");
            return errs;
        }

        // 后台编译专用区域
        private List<string> CompileDll(byte[] sourceBranchData, int fileType, string pcNo, string childCop, string drawingNumber, int? isChildPartNo, string documentType, bool? logicBlock = null)
        {
            var errMessages = new List<string>();
            // The lock object is static, so compiles from every instance run one at a time. This
            // matters because the shared cache is cleared and refilled below and read again later.
            lock (sysObj)
            {
                try
                {
                    // Clearing first keeps cache entries of an earlier compile out of this one.
                    CommonDataCache.Instance().ClearAll();

                    // The English range configuration is tried first, and the Chinese one only
                    // when the English one is null or empty. With neither, the call ends with a
                    // "no range config for file type" message.
                    var rangeInfo = _egiService.GetAllRangeInfo(fileType, "en_US");
                    if (rangeInfo == null || rangeInfo.Count == 0)
                        rangeInfo = _egiService.GetAllRangeInfo(fileType, "zh_CN");
                    if (rangeInfo == null || rangeInfo.Count == 0)
                        return new List<string> { string.Format("没找到文件类型 {0} 的区域配置", fileType) };
                    // ToDictionary throws on duplicate range names, and the catch below turns that
                    // into an error message.
                    var rangeConfigInfo = rangeInfo.ToDictionary(o => o.RangeFullInfo.Name, o => o);

                    FileData.Instance.OriginalDocumentConfigCollections = rangeInfo.ToDictionary(o => o.RangeFullInfo.Name, o => o);
                    FileData.Instance.SetShareParameter(new ShareParameter
                    {
                        CANo = pcNo,
                        DocumentNo = drawingNumber,
                        FileType = fileType,
                        IsChildPartNo = isChildPartNo,
                        FactoryName = childCop,
                        DocumentType = documentType
                    });

                    CompilerMangaerBase compileManager = null;

                    EditorInterface editor;

                    // Routing is the only file type handled. Any other type returns an
                    // "unsupported file type" message before anything is saved.
                    switch ((FileTypeFlag)fileType)
                    {
                        case FileTypeFlag.Routing:
                            editor = new Jalnovik.EDS.ExcelAddIn.Business.Routing.RoutingDbDataSaver();
                            compileManager = new Jalnovik.EDS.ExcelAddIn.Business.Routing.RoutingCompileManager(editor);
                            break;
                        default:
                            return new List<string> { string.Format("不支持编译文件类型 {0}", fileType) };
                    }

                    // Block mode is on only when logicBlock is given and true; a null counts as
                    // false.
                    compileManager.IsBlock = logicBlock.HasValue && logicBlock.Value;

                    editor.DocumentType = documentType;

                    string errMsg = "";


                    // Must run before GetAllCacheData is used below, because it fills the cache
                    // and sets each formula's ValueParams.
                    FillBussnessData(sourceBranchData, rangeConfigInfo);
                    // isChildPartNo.Value throws when the argument is null, and the catch reports
                    // the exception text.
                    var excelInfo = _egiService.GetExcelFileInfo(pcNo, drawingNumber, fileType, documentType, childCop, isChildPartNo.Value); // 查询状态;
                    // A missing record, or one whose PCNo differs, is replaced by a new record.
                    // That record copies any fields of the found one, then sets the identifying
                    // fields from the arguments and marks itself as a temporary save.
                    if (excelInfo == null || excelInfo.PCNo != pcNo)
                    {
                        var cExcelInfo = new ExcelFileInfo();
                        if (excelInfo != null)
                        {
                            ObjectUtil.CloneEntity<ExcelFileInfo>(excelInfo, cExcelInfo);
                        }

                        cExcelInfo.PCNo = pcNo;
                        cExcelInfo.DrawingNumber = drawingNumber;
                        cExcelInfo.ChildCop = childCop;
                        cExcelInfo.FileType = fileType;
                        cExcelInfo.DocumentType = documentType;
                        cExcelInfo.IsChildPartNo = isChildPartNo.Value;
                        cExcelInfo.IsTempSave = true;

                        excelInfo = cExcelInfo;
                    }

                    // Stores the whole refilled cache, serialized, as the record's business data
                    // before saving it.
                    excelInfo.BusinessData = CommonDataCache.Instance().GetAllCacheData().SerializeToJsonBuf();
                    _egiService.SaveExceInfo(excelInfo);

                    // Outside block mode the current session user must hold the check-out. A
                    // non-empty message from the service stops the compile with a "please check
                    // out and save again" note.
                    if (!compileManager.IsBlock)
                    {
                        var user = _egiService.GetLoginUserBySessionId(Jalnovik.EDS.ExcelAddIn.Core.RestClientPoxy.Session.SessionId);
                        var msg = _egiService.IsCheckOutMsg(pcNo, drawingNumber, fileType, documentType, isChildPartNo.Value, childCop, user.UserCode);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            errMessages.Add(msg + "  请重新签出保存！");
                            return errMessages;
                        }
                    }
                    // BuildEditor gets this same dictionary and adds and removes its entries in
                    // place, so the loop below sees the dictionary as BuildEditor left it.
                    BuildEditor(pcNo, childCop, drawingNumber, isChildPartNo, editor, rangeConfigInfo, out errMsg);

                    var dynamicRangeConfigInfoCollections = rangeConfigInfo;

                    var outList = new List<EpdRangeInfoDto>();

                    // Branch names are the text after the last underscore of every cache key
                    // containing "PropRange_". For example, keys "PropRange_A" and "X_PropRange_B"
                    // give the branches "A" and "B".
                    var branchs = CommonDataCache.Instance().GetAllCacheData().Where(o => o.Key.Contains("PropRange_"))
                        .Select(o => o.Key.Split('_').Last()).ToList();

                    // Iterates over a snapshot from ToList so entries can be removed and added
                    // while looping.
                    foreach (var item in dynamicRangeConfigInfoCollections.ToList())
                    {
                        // Each per-branch range is replaced by one copy per branch. For example,
                        // "Main_PropRangeTitle" with branches A and B becomes
                        // "Main_PropRangeTitle_A" and "Main_PropRangeTitle_B", each with a cloned
                        // RangeFullInfo renamed to its new key. With no branches the range is
                        // simply removed.
                        if (item.Key.EndsWith("_PropRangeTitle") || item.Key.EndsWith("_PropInputParameterValueList") || item.Key.EndsWith("_PropInternalParameterValueList") || item.Key.EndsWith("_PropRange_FormulaLinkup"))
                        {
                            dynamicRangeConfigInfoCollections.Remove(item.Key);
                            foreach (var branch in branchs)
                            {
                                //添加独有的参数到单元格表中,用于区分

                                var newFullInfo = item.Value.RangeFullInfo.Clone();
                                newFullInfo.Name = item.Key + "_" + branch;

                                var newExp = new EpdRangeInfoDto
                                {
                                    ColumnNameList = item.Value.ColumnNameList,
                                    ColumnInfoList = item.Value.ColumnInfoList,
                                    RangeCondition = item.Value.RangeCondition,
                                    RangeFullInfo = newFullInfo
                                };
                                dynamicRangeConfigInfoCollections[item.Key + "_" + branch] = newExp;
                            }
                        }
                    }

                    // The entries are sorted by ReadOrder into a new dictionary, and its values
                    // become the editor's range list.
                    dynamicRangeConfigInfoCollections = dynamicRangeConfigInfoCollections.OrderBy(o => o.Value.RangeFullInfo.ReadOrder).ToDictionary(o => o.Key, o => o.Value);
                    outList = dynamicRangeConfigInfoCollections.Values.ToList();




                    FileData.Instance.RangeConfigInfoCollections = dynamicRangeConfigInfoCollections;

                    editor.RangeConfigInfo = outList;

                    // The equipment type comes from the drawing, or from the project PCN when no
                    // drawing is found. When neither exists, the call returns an error message and
                    // nothing is compiled or saved.
                    var drawingInfo = _egiService.GetDrawingInfo(drawingNumber);
                    if (drawingInfo == null)
                    {
                        var projectPcn = _egiService.GetProjectPcnByPcNo(pcNo);
                        if (projectPcn == null)
                        {
                            errMsg = string.Format("获取当前电梯形式错误,没找到相应的EdsDrawingVersion，图号 {0}", drawingNumber);
                            errMessages.Add(errMsg);
                            return errMessages;
                        }
                        FileData.Instance.CurrentEquipmentType = projectPcn.EquipmentType;
                    }
                    else
                        FileData.Instance.CurrentEquipmentType = drawingInfo.EquipmentType;


                    // The compile manager needs the file and document types set before
                    // DealCurrentFileType runs. Its DbData is what gets saved afterwards.
                    compileManager.CurrentFileType = (FileTypeFlag)fileType;
                    compileManager.CurrentDocumentType = documentType;
                    compileManager.DealCurrentFileType();

                    _egiService.SaveDllInfo(compileManager.DbData);
                }
                catch (Exception ex)
                {
                    // Every exception thrown after the lock is taken comes back as its full text
                    // in the list instead of propagating.
                    errMessages.Add(ex.ToString());
                }
                return errMessages;
            }
        }

        // 缓存数据处理
        private void FillBussnessData(byte[] sourceBranchData, Dictionary<string, EpdRangeInfoDto> rangeConfigs)
        {
            // A null result ends the method before anything is cached, which leaves the cache
            // empty after CompileDll has cleared it.
            var sourceData = sourceBranchData.DeserializeBufToJsonObj<Dictionary<string, object>>();
            if (sourceData == null) return;
            foreach (var item in sourceData)
            {
                CommonDataCache.Instance().AddCache(item.Key, item.Value);
            }

            // Ranges are grouped by FindName: "Formula" ranges hold formula entities, while
            // "Input" and "Internal" ranges hold the parameters a formula may refer to. Ranges
            // with no cached data are skipped.
            var alllist = rangeConfigs.Values.Where(o => o.RangeFullInfo.FindName == "Formula").ToList();
            var inputlist = rangeConfigs.Values.Where(o => o.RangeFullInfo.FindName == "Input").Where(c => CommonDataCache.Instance().TryGetRealData<ParameterEntity>(c.RangeFullInfo.Name) != null).SelectMany(c => CommonDataCache.Instance().TryGetRealData<ParameterEntity>(c.RangeFullInfo.Name)).ToList();
            var internallist = rangeConfigs.Values.Where(o => o.RangeFullInfo.FindName == "Internal").Where(c => CommonDataCache.Instance().TryGetRealData<ParameterEntity>(c.RangeFullInfo.Name) != null).SelectMany(c => CommonDataCache.Instance().TryGetRealData<ParameterEntity>(c.RangeFullInfo.Name)).ToList();
            // Union removes repeated parameter entries, so a parameter held in both lists is
            // matched once.
            var stackParameterlist = inputlist.Union(internallist).ToList(); // 所有计算单元格
            foreach (var item in alllist)
            {
                //公式、条件一起化
                var formulaList = CommonDataCache.Instance().TryGetRealData<FormulaEntity>(item.RangeFullInfo.Name);
                // A formula range with no cached formula entities is skipped.
                if (formulaList == null) continue;
                //一组条件多个公式
                foreach (var fe in formulaList)
                {
                    var valuelist = new List<IList<string>>();
                    // Without conditions, a non-empty linkup value gives a single parameter list.
                    // Otherwise each Data entry whose key starts with "Formula" gives its own
                    // list.
                    if (fe.Condition == null)
                    {
                        if (!string.IsNullOrEmpty(fe.FormulaDetailLinkupValue))
                        {
                            valuelist.Add(ParseFormulaExp(fe.FormulaDetailLinkupValue));
                        }
                        else
                        {
                            foreach (var formulaItem in fe.Data.Where(s => s.Key.StartsWith("Formula")))
                            {
                                var formula = formulaItem.Value;

                                valuelist.Add(ParseFormulaExp(formula));
                            }
                        }
                    }
                    else
                        foreach (var condType in fe.Condition)
                        {
                            // With conditions, the lists are aligned by result position. Result i
                            // of every condition group adds its variables and that group's
                            // condition keys to list i. For example, two groups with two results
                            // each give two lists.
                            for (var i = 0; i < condType.Results.Count; ++i)
                            {
                                var resultValue = condType.Results[i].Value;
                                if (valuelist.Count <= i)
                                    valuelist.Add(new List<string>());
                                (valuelist[i] as List<string>).AddRange(ParseFormulaExp(resultValue));
                                (valuelist[i] as List<string>).AddRange(condType.Conditions.Select(o => o.Key).ToList());
                            }
                        }
                    // Each collected name is kept only if it matches a parameter's PropertyName or
                    // Alias, and is stored as the PropertyName. Names with no match, such as
                    // constants, are dropped.
                    for (var i = 0; i < valuelist.Count; ++i)
                    {
                        var valueParam = valuelist[i];
                        var valueparamstack = new List<string>();
                        for (var ii = 0; ii < valueParam.Count; ii++)
                        {
                            var v = valueParam[ii];
                            var c = stackParameterlist.FirstOrDefault(o => o.PropertyName == v || o.Alias == v);
                            if (c != null)
                                valueparamstack.Add(c.PropertyName);
                        }
                        valuelist[i] = valueparamstack;
                    }
                    // Each list becomes one comma-joined string without repeats. For example, with
                    // a parameter Height whose alias is H, the tokens H, Height and W give
                    // "Height" when W matches no parameter.
                    fe.ValueParams = valuelist.Select(o => string.Join(",", o.Distinct().ToList())).ToArray();
                }
            }
        }

        // 处理公式
        private string[] ParseFormulaExp(string content)
        {
            // Empty or null content gives no variables.
            if (string.IsNullOrEmpty(content)) return new string[0];
            // MathML is handled by the formula parser, and its variables are returned without the
            // constVars filter below.
            var eq = getMathParam(content);
            if (eq != null)
                return eq.ToArray();
            var expTokenizer = new ExpressionTokenizer();
            var parseResult = expTokenizer.Parser(content);
            // Plain expressions keep only the Variable tokens, minus any name equal, ignoring
            // case, to a public property or method name of CRunItemBase.
            return parseResult.Where(o => o.Key == TokenType.Variable).Select(o => o.Value).ToArray()
                .Where(o => !constVars.Contains(o.ToLower())).ToArray();
        }

        // 编辑器封装
        private bool BuildEditor(string pcNo, string childCop, string drawingNumber, int? isChildPartNo, EditorInterface editor, Dictionary<string, EpdRangeInfoDto> rangeConfigInfo, out string errMsg)
        {
            // Fills the editor with the document identity and the cached data, and expands the
            // branch ranges in the caller's dictionary. Returns false with errMsg set when no
            // equipment type is found or an exception occurs.
            try
            {
                var de = editor;
                de.PCNo = pcNo;
                de.DesignPCNo = de.PCNo; //原PCNO
                de.BranchName = childCop; //代表公司
                // Compiles run without an interactive user, so the designer is set to a fixed
                // system name.
                de.Designer = "SYSAutoCompiler";
                de.DrawingNo = drawingNumber;
                de.IsChildPartNo = isChildPartNo;
                de.AllCacheReadedData = CommonDataCache.Instance().GetAllCacheData(); // 所有缓存数据
                // ToDictionary stores a separate copy of the unexpanded configuration, which
                // replaces the one CompileDll set earlier.
                FileData.Instance.OriginalDocumentConfigCollections = rangeConfigInfo.ToDictionary(o => o.Key, o => o.Value);

                var dynamicRangeConfigInfoCollections = rangeConfigInfo;

                var outList = new List<EpdRangeInfoDto>();

                var branchs = CommonDataCache.Instance().GetAllCacheData().Where(o => o.Key.Contains("PropRange_")).Select(o => o.Key.Split('_').Last()).ToList();

                // Same per-branch expansion as in CompileDll, applied to the caller's dictionary
                // since dynamicRangeConfigInfoCollections points to it until it is reassigned
                // below.
                foreach (var item in dynamicRangeConfigInfoCollections.ToList())
                {
                    if (item.Key.EndsWith("_PropRangeTitle") || item.Key.EndsWith("_PropInputParameterValueList") || item.Key.EndsWith("_PropInternalParameterValueList") || item.Key.EndsWith("_PropRange_FormulaLinkup"))
                    {
                        dynamicRangeConfigInfoCollections.Remove(item.Key);
                        foreach (var branch in branchs)
                        {
                            //添加独有的参数到单元格表中,用于区分

                            var newFullInfo = item.Value.RangeFullInfo.Clone();
                            newFullInfo.Name = item.Key + "_" + branch;

                            var newExp = new EpdRangeInfoDto
                            {
                                ColumnNameList = item.Value.ColumnNameList,
                                ColumnInfoList = item.Value.ColumnInfoList,
                                RangeCondition = item.Value.RangeCondition,
                                RangeFullInfo = newFullInfo
                            };
                            dynamicRangeConfigInfoCollections[item.Key + "_" + branch] = newExp;
                        }
                    }
                }

                dynamicRangeConfigInfoCollections = dynamicRangeConfigInfoCollections.OrderBy(o => o.Value.RangeFullInfo.ReadOrder).ToDictionary(o => o.Key, o => o.Value);
                outList = dynamicRangeConfigInfoCollections.Values.ToList();

                FileData.Instance.RangeConfigInfoCollections = dynamicRangeConfigInfoCollections;

                // Same lookup order as in CompileDll: the drawing first, then the project PCN, and
                // otherwise a failure with the drawing number in the message.
                var drawingInfo = _egiService.GetDrawingInfo(drawingNumber);
                if (drawingInfo == null)
                {
                    var projectPcn = _egiService.GetProjectPcnByPcNo(pcNo);
                    if (projectPcn == null)
                    {
                        errMsg = string.Format("获取当前电梯形式错误,没找到相应的EdsDrawingVersion，图号 {0}", drawingNumber);
                        return false;
                    }
                    FileData.Instance.CurrentEquipmentType = projectPcn.EquipmentType;
                }
                else
                    FileData.Instance.CurrentEquipmentType = drawingInfo.EquipmentType;

                de.RangeConfigInfo = outList;
                de.FileType = editor.FileType;
                de.DocumentType = editor.DocumentType;

                errMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                // The full exception text becomes errMsg, and false is returned instead of
                // throwing.
                errMsg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// 常量、方法、常量
        /// </summary>
        private List<string> constVars = typeof(CRunItemBase).GetProperties().Select(o => o.Name.ToLower())
            .Union(typeof(CRunItemBase).GetMethods().ToList().Select(o => o.Name.ToLower())).ToList();

        /// <summary>
        /// Each instance gets the platform service client from the shared DBServiceClient instance
        /// when it is constructed.
        /// </summary>
        private readonly IPlatformService _egiService = DBServiceClient.Instance.EGIPlatformService;

        /// <summary>
        /// Static, so the lock in CompileDll covers all instances of this class.
        /// </summary>
        private static object sysObj = new object();
    }
}
