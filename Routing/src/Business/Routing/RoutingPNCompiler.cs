/*
 * Two compilers turn routing table rows into VB code. RoutingPartNoCompile treats every row as
 * relevant. It overrides the comparison operands: the part-number variable's name on the left, and
 * on the right the row's part number, derived from the drawing number unless the two are equal.
 * RoutingComputePNO uses the generated condition text to emit one If/ElseIf chain assigning each
 * row's PartNo to PN, with a fallback that sets PN to an empty string. It writes into the
 * statement block it is given and returns null rather than generated functions.
 */
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EDS.ExcelAddIn.DataEntity.Routing;
using Jalnovik.EDS.ExcelAddIn.Commons;

namespace Jalnovik.EDS.ExcelAddIn.Business.Routing
{
	class RoutingComputePNO : RoutingPartNoCompile
	{
        public RoutingComputePNO(string drawingNo, string rangeName, CompilerBase codeBuilder, VBVariable partNumber)
            : base(drawingNo, rangeName, "RoutingComputePNO")
		{
            this.CodeBuilder = codeBuilder;
            this.PartNumber = partNumber;
		}
		override public Dictionary<string, VBFunction> Compile(List<RoutingTableEntity> list, VBCompoundStatement stmts)
		{
            this.ValueList = list;
            CompileAttribute compileAttribute = null;
            // compileAttribute is the key attribute whose value for each row becomes that row's
            // branch condition.
            this.FindIfElseKey(out compileAttribute);
            bool first = true;
            VBIf vbIf = null;

            foreach (RoutingTableEntity routingTableEntity in list)
            {
                this.CurrentObject = routingTableEntity;
                if (this.IsNeedToDeal())
                {
                    VBStatementConst pnAssignment = new VBStatementConst();
                    pnAssignment.ConstStmt = VBCodeGenMisc.Assigment("PN", VBCodeGenMisc.StringLiteral(routingTableEntity.PartNo));
                    string operString = compileAttribute.FetchValue(routingTableEntity) as string;
                    // The first row opens the If in stmts and later rows add ElseIf branches to
                    // it, so list order is the order in which conditions are tested.
                    if (first)
                    {
                        first = false;
                        vbIf = new VBIf();
                        vbIf.LogicExpression = this.GenLogicText(operString, compileAttribute);
                        stmts.AddStatement(vbIf);
                        vbIf.AddStatement(pnAssignment);
                        vbIf.Annotation = new VBStatementAnnotation(new GenAnnotationInfoForEntity(base.ExcelRangeName, routingTableEntity).GenAnnotation());

                    }
                    else
                    {
                        VBElseIf elseIf = new VBElseIf();
                        elseIf.LogicExpression = this.GenLogicText(operString, compileAttribute);
                        elseIf.AddStatement(pnAssignment);
                        vbIf.AddElseIf(elseIf);
                        elseIf.Annotation = new VBStatementAnnotation(new GenAnnotationInfoForEntity(base.ExcelRangeName, routingTableEntity).GenAnnotation());
                    }
                }
            }
            // With no rows there is no If, so the empty PN assignment goes straight into stmts;
            // otherwise it becomes the Else branch.
            if (vbIf == null)
            {
                this.GenElseStmt(compileAttribute, stmts);
            }
            else
            {
                VBElse elseStmt = new VBElse();
                GenElseStmt(compileAttribute, elseStmt);
                vbIf.Else = elseStmt;
            }
			// No separate functions are generated here, so null is returned.
			return null;
		}
		protected override void GenElseStmt(CompileAttribute compileInfo, VBCompoundStatement stmts)
		{
			string operString = VBCodeGenMisc.Assigment("PN", VBCodeGenMisc.StringLiteral(""));
			stmts.AddStatement(new VBStatementConst(operString));

		}
	}
	class RoutingPartNoCompile : CompileForDrawingEntitySeem<RoutingTableEntity>
	{
		public CompilerBase CodeBuilder { get; set; }
		public VBVariable PartNumber { get; set; }
		string _drawingNO;
        public RoutingPartNoCompile(string drawingNo, string rangeName, string noMatchError)
            : base(rangeName, noMatchError)
		{
			_drawingNO = drawingNo;
            this.BomOwner = new VBBom();
		}
		/// <summary>
		/// Every row is compiled; none is filtered out.
		/// </summary>
		protected override bool IsNeedToDeal()
		{
			return true;
		}
		protected override string GetLeftOper(CompileAttribute compileInfo)
		{
            return PartNumber.Name;
		}
		protected override string GetRightOper(CompileAttribute compileInfo)
		{
			RoutingTableEntity route = this.CurrentObject as RoutingTableEntity;
            // A row PartNo equal to the drawing number is used as is; otherwise GeneratePartNo
            // builds the value from the drawing number and the row PartNo, and the result is
            // formatted for the attribute's data type.
            string partnumber = _drawingNO == route.PartNo ? route.PartNo : CommonHelper.GeneratePartNo(_drawingNO, route.PartNo, "");
			return ValueDecorator.Instance().DecorateBomValue(partnumber, compileInfo.DataType);
		}
	}
}
