/*
 * Builds parts of the generated VB code for routing documents. CompileForDrawingEntitySeem turns a
 * list of entities into an If/ElseIf chain keyed on the property marked with CompileAttribute,
 * creating one empty Sub per distinct key. CompileForBomTable writes one Sub per table row, and
 * through XResultCompileResult that Sub adds the row's detail lines to the Bom list, with
 * conditioned sub-tables wrapped in an If chain. The parser and annotation classes supply cell
 * values and source-row comments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jalnovik.EDS.ExcelAddIn.DataEntity.Routing;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
	/// <summary>
	/// 标出实体中用于If/ElseIf分支的属性
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class CompileAttribute : Attribute
	{
		public string DataType { get; set; }
		/// <summary>
		/// Not given in the attribute usage; FindIfElseKey fills it with the property the attribute
		/// sits on, and FetchValue needs it.
		/// </summary>
		public PropertyInfo Property { get; set; }

		public object FetchValue(object entity)
		{
			return this.Property.GetValue(entity, null);
		}
	}

	/// <summary>
	/// 按实体的分支属性生成If/ElseIf: 每个不同的值一个函数, 都不符合时为错误
	/// </summary>
	public abstract class CompileForDrawingEntitySeem<T> where T : EntityBase
	{
		private readonly string noMatchError;

		protected CompileForDrawingEntitySeem(string rangeName, string noMatchError)
		{
			this.ExcelRangeName = rangeName;
			this.noMatchError = noMatchError;
		}

		public string ExcelRangeName { get; set; }
		public string FunPrefix { get; set; }
		public VBBom BomOwner { get; set; }
		public CompileAttribute IfElseKey { get; set; }
		protected List<T> ValueList { get; set; }
		protected T CurrentObject { get; set; }

		protected void FindIfElseKey(out CompileAttribute compileAttribute)
		{
			// Takes the first property from GetProperties that carries CompileAttribute; First
			// throws if T has none.
			var property = typeof(T).GetProperties().First(o => o.IsDefined(typeof(CompileAttribute), true));
			compileAttribute = (CompileAttribute)property.GetCustomAttributes(typeof(CompileAttribute), true)[0];
			compileAttribute.Property = property;
			this.IfElseKey = compileAttribute;
		}

		protected abstract bool IsNeedToDeal();

		protected abstract string GetLeftOper(CompileAttribute compileInfo);

		protected abstract string GetRightOper(CompileAttribute compileInfo);

		protected string GenLogicText(string operString, CompileAttribute compileInfo)
		{
			// Both operands come from the subclass and may read CurrentObject, which Compile sets
			// before this call.
			return this.GetLeftOper(compileInfo) + " = " + this.GetRightOper(compileInfo);
		}

		protected virtual void GenElseStmt(CompileAttribute compileInfo, VBCompoundStatement stmts)
		{
			stmts.AddStatement(new VBStatementConst("Throw New Exception(" + VBCodeGenMisc.StringLiteral(this.noMatchError) + ")"));
		}

		/// <summary>
		/// 清空BomOwner, 再按分支调用各值的函数
		/// </summary>
		public virtual Dictionary<string, VBFunction> Compile(List<T> list, VBCompoundStatement stmts)
		{
			this.ValueList = list;
			CompileAttribute compileAttribute = null;
			this.FindIfElseKey(out compileAttribute);
			var functions = new Dictionary<string, VBFunction>();
			var vbIf = new VBIf { Else = new VBElse() };
			// The emitted code clears the Bom first, so the branch Sub that runs next starts from
			// an empty list.
			stmts.AddStatement(new VBStatementConst(this.BomOwner.Name + ".Clear()"));
			foreach (T entity in list)
			{
				this.CurrentObject = entity;
				string key = compileAttribute.FetchValue(entity) as string;
				// Entities the subclass rejects add no branch, and neither do later entities whose
				// key was already seen, so the first entity with a key decides that branch's text.
				// Sub names are FunPrefix plus a running count, for example Sel0 and then Sel1.
				if (this.IsNeedToDeal() && !functions.ContainsKey(key))
				{
					var function = new VBFunction(this.FunPrefix + functions.Count) { IsSub = true };
					functions.Add(key, function);
					vbIf.AddBranch(this.GenLogicText(key, compileAttribute)).AddStatement(new VBStatementConst(function.Name + "()"));
				}
			}
			// With no branches, the throw goes straight into stmts, so the emitted code throws
			// whenever it runs. Otherwise the throw becomes the Else of the chain.
			this.GenElseStmt(compileAttribute, functions.Count == 0 ? stmts : vbIf.Else);
			if (functions.Count > 0)
			{
				stmts.AddStatement(vbIf);
			}
			// The Subs come back empty and are not added to any class here; each key maps to the
			// Sub its branch calls.
			return functions;
		}
	}

	/// <summary>
	/// 一行表的明细: 没有条件时直接加入, 否则加入第一个成立的条件的子表的明细
	/// </summary>
	public class CompileForBomTable<T> where T : RoutingTableEntity
	{
		private readonly string rangeName;

		public CompileForBomTable(string rangeName)
		{
			this.rangeName = rangeName;
		}

		public VBBom BomVariable { get; set; }
		public string FunctionName { get; set; }
		public List<VBVariable> VariableList { get; set; }
		public VBClass OwnerClass { get; set; }
		public VBFunction OwnerFunction { get; set; }
		public XResultCompileResult<T> ResultCompiler { get; set; }
		public TableOfBomBaseComputeResultParser ReturnValueParser { get; set; }

		public void Compile(T entity)
		{
			var function = new VBFunction(this.FunctionName) { IsSub = true };
			function.Annotation = new VBStatementAnnotation(new GenAnnotationInfoForEntity(this.rangeName, entity).GenAnnotation());
			this.OwnerClass.AddFucntion(function);
			this.OwnerFunction.AddStatement(new VBStatementConst(this.FunctionName + "()"));
			var vbIf = new VBIf();
			// An entity without sub-tables counts as its own single table. Tables without a
			// condition write into the Sub body, so their lines are always added. Each conditioned
			// table becomes the next branch, using only its first condition.
			foreach (var table in entity.SubRoutingTableList ?? new List<RoutingTableEntity> { entity })
			{
				var stmts = table.Condition == null || table.Condition.Count == 0 ? function : vbIf.AddBranch(VBCodeGenMisc.LogicExpression(table.Condition[0], this.VariableList));
				this.ResultCompiler.Compile(table, stmts, this.ReturnValueParser, this.VariableList);
			}
			// LogicExpression stays null when no table had a condition, and then no If is written.
			if (vbIf.LogicExpression != null)
			{
				function.AddStatement(vbIf);
			}
		}
	}

	/// <summary>
	/// 把表的明细行加入Bom
	/// </summary>
	public class XResultCompileResult<T>
	{
		private readonly string rangeName;

		public XResultCompileResult(string rangeName)
		{
			this.rangeName = rangeName;
		}

		public VBBom VBBomVariable { get; set; }

		public void Compile(RoutingTableEntity table, VBCompoundStatement stmts, TableOfBomBaseComputeResultParser parser, List<VBVariable> variables)
		{
			stmts.AddStatement(new VBStatementAnnotation(new GenAnnotationInfoForEntity(this.rangeName, table).GenAnnotation()));
			foreach (var detail in table.PartDetailInfoList)
			{
				// Each detail becomes a Dictionary literal. For example, key Op with value Width,
				// where Width is a declared variable, gives {"Op", CStr(Width)}.
				var values = detail.Data.Select(o => "{" + VBCodeGenMisc.StringLiteral(o.Key) + ", " + parser.Parse(o.Value, variables) + "}");
				stmts.AddStatement(new VBStatementConst(this.VBBomVariable.Name + ".Add(New Dictionary(Of String, String) From {" + string.Join(", ", values) + "})"));
			}
		}
	}

	/// <summary>
	/// 明细的值: 参数名为该参数的值, 否则为文字
	/// </summary>
	public class TableOfBomBaseComputeResultParser
	{
		public string Parse(string value, List<VBVariable> variables)
		{
			// Only an exact variable-name match is read at run time through CStr; anything else,
			// numbers included, becomes a quoted literal.
			return variables.Any(o => o.Name == value) ? "CStr(" + value + ")" : VBCodeGenMisc.StringLiteral(value);
		}
	}

	public class GenAnnotationInfoForEntity
	{
		private readonly string rangeName;
		private readonly EntityBase entity;

		public GenAnnotationInfoForEntity(string rangeName, EntityBase entity)
		{
			this.rangeName = rangeName;
			this.entity = entity;
		}

		public string GenAnnotation()
		{
			// Gives text such as Bom: 5-9, taken from the entity's RowRange X and Y.
			return string.Format("{0}: {1}-{2}", this.rangeName, this.entity.RowRange.X, this.entity.RowRange.Y);
		}
	}
}
