/*
 * Builds the source of a VB class, in namespace Routing with base class RoutingRunItem, from the
 * RoutingEntity in ExcelData. Compile runs a fixed sequence. It creates the class and its
 * overriding SelectSubPart sub and initializes from the data. It then generates input-parameter,
 * XY-table, formula, part-number and routing-table code, and finally asks the class object for its
 * text. CreateClass must run first because every later step adds functions to ClassObject.
 * FunSelectSubPart must exist before SaveAllParaList and CompileRoutingTable receive it or its
 * body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using Jalnovik.EDS.ExcelAddIn.DataEntity.Routing;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Routing
{
	public class RoutingCodeBuilder : CompilerBase
	{
		public RoutingCodeBuilder()
		{
		}

        /// <summary>
        /// Overriding SelectSubPart sub made by CreateOverridesFunction; CompileRoutingTable writes
        /// the part-number selection into its body.
        /// </summary>
        private VBFunction FunSelectSubPart { get; set; }

        public RoutingEntity ExcelData { get; set; }

		public override string Compile()
		{
			CreateClass();
			CreateOverridesFunction();
			this.Initialize(this.ExcelData);

			this.GenSetInputParameterFunc();

            VBFunction functionXY = this.CompileXYTable(this.ExcelData.XyTableEntities);
            // Internal-parameter code is generated only when the sheet has at least one formula,
            // combining the XY-table and formula functions; a null or empty FormulaList skips it.
            if (this.ExcelData.FormulaList != null && this.ExcelData.FormulaList.Count > 0)
            {
                VBFunction functionF = this.CompileFormula(this.ExcelData.FormulaList);
                this.GenComputInternalPara(functionXY, functionF);
            }

            this.SaveAllParaList(FunSelectSubPart);

            this.CompileRoutingTable(this.ExcelData.RoutingTableList);

            this.GenOutputProertyListFunction();
			return this.ClassObject.GenCode();
		}

		private void CreateClass()
		{
			this.ClassObject = new VBClass();
			this.ClassObject.AddUsing("System");
			this.ClassObject.AddUsing("System.Collections.Generic");
			this.ClassObject.AddUsing("Microsoft.VisualBasic.Information");
			this.ClassObject.AddUsing("Jalnovik.EDS.ExcelAddIn.FunctionLibrary");
			this.ClassObject.AddUsing("Jalnovik.EDS.ExcelAddIn.Business.RunItemBase");
			this.ClassObject.AddUsing("Jalnovik.EDS.ExcelAddIn.Core.Data");
			this.ClassObject.Namespace = "Routing";
			this.ClassObject.IsPublic = true;
			this.ClassObject.IsBlock = this.IsBlock;
			this.ClassObject.BaseClass = "RoutingRunItem";
		}

		private void CreateOverridesFunction()
		{
			this.FunSelectSubPart = new VBFunction("SelectSubPart");
			this.FunSelectSubPart.IsPublic = true;
			this.FunSelectSubPart.IsOverride = true;
			this.FunSelectSubPart.IsSub = true;
			this.ClassObject.AddFucntion(this.FunSelectSubPart);
		}

		private void CompileRoutingTable(List<RoutingTableEntity> listEnt)
		{
            // The Table range config supplies the range name passed to every compiler below.
            var config = this.GetRangeConfigByFindName("Table");

            VBFunction PNO_Function = new VBFunction("ComputePNO");
            PNO_Function.IsOverride = true;
            PNO_Function.IsPublic = true;
            PNO_Function.IsSub = true;
            this.ClassObject.AddFucntion(PNO_Function);

            // Both checks guard the title because its DocumentNo is the drawing number that the
            // generated part-number comparisons use.
            if (this.ExcelData.Title == null)
            {
                throw new Exception(LanguageHelper.GetString("MBomCodeBuilder_TitleRangeEnityEmptyCheckTitleRangeDataWhetherRight"));
            }
            if (string.IsNullOrWhiteSpace(this.ExcelData.Title.DocumentNo))
            {
                throw new Exception(LanguageHelper.GetString("RoutingTableCompiler_TitleRangeCanNotEmpty"));
            }
			// Writes an If/ElseIf chain into the ComputePNO body that assigns PN per row; its
			// return value is not used.
			RoutingComputePNO computePNO = new RoutingComputePNO(this.ExcelData.Title.DocumentNo, config.RangeFullInfo.Name, this, SystemVariableList.GetPartNumber());
			computePNO.Compile(listEnt, PNO_Function.Body);

			// The selector writes its branching into the SelectSubPart body and returns one
			// generated function per key, each of which is added to the class.
			RoutingPartNoCompile selector = new RoutingPartNoCompile(this.ExcelData.Title.DocumentNo, config.RangeFullInfo.Name,
			                                                    BomBaseNonStandardCodeConst.UNSTANDARD_PARTNO_NOMATCH);
			selector.CodeBuilder = this;
			selector.FunPrefix = "SelectRoutingPartNo";
            selector.PartNumber = SystemVariableList.GetPartNumber();

			foreach (var item in selector.Compile(listEnt, this.FunSelectSubPart.Body))
			{
				this.ClassObject.AddFucntion(item.Value);

				// Rows whose key value equals this function's key; only the first is used below,
				// so each returned key must match at least one row.
				var routingTableForCurrentFormula = listEnt.Where(routingTable =>
				                                                 {
				                                                 	return selector.IfElseKey.FetchValue(routingTable) as string ==
				                                                 	       item.Key;
				                                                 }).ToList();
                item.Value.Annotation = new VBStatementAnnotation(new GenAnnotationInfoForEntity(config.RangeFullInfo.Name, routingTableForCurrentFormula[0]).GenAnnotation());
                var bomTableCompiler = new CompileForBomTable<RoutingTableEntity>(config.RangeFullInfo.Name);
                bomTableCompiler.BomVariable = new VBBom();
                // Named from the first matching row's range, e.g. rows 5 to 9 give
                // ComputeRoutingNor5tor9.
                bomTableCompiler.FunctionName = string.Format("ComputeRoutingNor{0}tor{1}", routingTableForCurrentFormula[0].RowRange.X,
                                                 routingTableForCurrentFormula[0].RowRange.Y);
				bomTableCompiler.VariableList = base.AllVariables;
                bomTableCompiler.OwnerClass = this.ClassObject;
				// The table compiler writes into the selector's function, shares the builder's
				// variables and gives the result compiler the same fresh VBBom.
				bomTableCompiler.OwnerFunction = item.Value;
                var compileResult = new XResultCompileResult<RoutingTableEntity>(config.RangeFullInfo.Name);
                compileResult.VBBomVariable = bomTableCompiler.BomVariable;
				bomTableCompiler.ResultCompiler = compileResult;
				bomTableCompiler.ReturnValueParser = new TableOfBomBaseComputeResultParser();
				bomTableCompiler.Compile(routingTableForCurrentFormula[0]);
			}
		}
	}
}
