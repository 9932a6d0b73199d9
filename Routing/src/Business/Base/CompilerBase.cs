/*
 * Builds the VB source of a generated calculation class step by step on ClassObject. Initialize
 * must run first: it names the class and declares one field per document parameter, and it also
 * records the inputs apart. The later methods look up AllVariables to type literals. Each method
 * adds its own Sub to the class, and ComputeInternalPara only calls the XY and formula Subs it is
 * given, in that order.
 */
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
	/// <summary>
	/// 代码生成: 参数、XY表、公式及输出属性
	/// </summary>
	public abstract class CompilerBase
	{
		private readonly List<VBVariable> inputVariables = new List<VBVariable>();

		public CompilerBase()
		{
			this.AllVariables = new List<VBVariable>();
		}

		public VBClass ClassObject { get; set; }
		public List<VBVariable> AllVariables { get; private set; }
		public string CANo { get; set; }
		public FileTypeFlag FileType { get; set; }
		public List<EpdRangeInfoDto> RangeConfigList { get; set; }
		public List<string> DbPropertyList { get; set; }
		public bool IsBlock { get; set; }

		public abstract string Compile();

		public EpdRangeInfoDto GetRangeConfigByFindName(string findName)
		{
			return this.RangeConfigList.FirstOrDefault(o => o.RangeFullInfo.FindName == findName);
		}

		/// <summary>
		/// 类名, 及文档的各参数声明为类的变量
		/// </summary>
		public void Initialize(FileEntity data)
		{
			// The class name is C plus the file type name, for example CRouting.
			this.ClassObject.Name = "C" + this.FileType;
			this.ClassObject.Annotation = new VBStatementAnnotation(this.FileType + " " + this.CANo);
			// Parameters come from every property of data whose value is a sequence of
			// ParameterEntity. A name already declared is skipped, so its first occurrence fixes
			// the type: only DataType String gives a String field, and any other type gives
			// Double.
			var parameters = data.GetType().GetProperties().Select(o => o.GetValue(data, null)).OfType<IEnumerable<ParameterEntity>>().SelectMany(o => o);
			foreach (var parameter in parameters)
			{
				if (this.AllVariables.Any(o => o.Name == parameter.PropertyName))
				{
					continue;
				}
				var variable = new VBVariable(parameter.PropertyName, parameter.DataType == "String" ? "String" : "Double");
				this.AllVariables.Add(variable);
				this.ClassObject.AddVariable(variable);
				if (parameter is InputParameterEntity)
				{
					this.inputVariables.Add(variable);
				}
			}
		}

		public void GenSetInputParameterFunc()
		{
			var function = this.AddFunction("SetInputParameter", true);
			function.Parameters = "ByVal name As String, ByVal value As Object";
			foreach (var variable in this.inputVariables)
			{
				// Each input gets its own If rather than an ElseIf. A name that matches no input
				// changes nothing.
				var vbIf = new VBIf { LogicExpression = "name = " + VBCodeGenMisc.StringLiteral(variable.Name) };
				vbIf.AddStatement(new VBStatementConst(VBCodeGenMisc.Assigment(variable.Name, "value")));
				function.AddStatement(vbIf);
			}
		}

		public VBFunction CompileXYTable(List<XYTableEntity> tables)
		{
			var function = this.AddFunction("ComputeXYTable", false);
			foreach (var table in tables)
			{
				var vbIf = new VBIf { Annotation = new VBStatementAnnotation(new GenAnnotationInfoForEntity("XYTable", table).GenAnnotation()) };
				// Branches are tested in list order, so the first X value not below the input
				// wins. With X values 10 and 20 and Y values 1 and 2, an X of 15 sets Y to 2, and
				// an X of 25 sets nothing. YValues needs at least as many items as XValues.
				for (int i = 0; i < table.XValues.Count; i++)
				{
					vbIf.AddBranch(table.XParameter + " <= " + this.DecorateValue(table.XParameter, table.XValues[i]))
						.AddStatement(new VBStatementConst(VBCodeGenMisc.Assigment(table.YParameter, this.DecorateValue(table.YParameter, table.YValues[i]))));
				}
				function.AddStatement(vbIf);
			}
			return function;
		}

		public VBFunction CompileFormula(List<FormulaEntity> formulas)
		{
			var function = this.AddFunction("ComputeFormula", false);
			foreach (var formula in formulas)
			{
				function.AddStatement(new VBStatementAnnotation(new GenAnnotationInfoForEntity("Formula", formula).GenAnnotation()));
				if (formula.Condition == null || formula.Condition.Count == 0)
				{
					// With no condition, the value is the first Data entry whose key starts with
					// Formula, written as VB expression text as it stands. First throws if there
					// is no such entry.
					string expression = formula.Data.First(o => o.Key.StartsWith("Formula")).Value;
					function.AddStatement(new VBStatementConst(VBCodeGenMisc.Assigment(formula.PropertyName, expression)));
					continue;
				}
				var vbIf = new VBIf();
				foreach (var condition in formula.Condition)
				{
					// Each condition becomes a branch in order and assigns its first result; if
					// none holds, the property keeps its value.
					vbIf.AddBranch(VBCodeGenMisc.LogicExpression(condition, this.AllVariables))
						.AddStatement(new VBStatementConst(VBCodeGenMisc.Assigment(formula.PropertyName, condition.Results[0].Value)));
				}
				function.AddStatement(vbIf);
			}
			return function;
		}

		/// <summary>
		/// 先算XY表, 再算公式
		/// </summary>
		public void GenComputInternalPara(VBFunction functionXY, VBFunction functionF)
		{
			var function = this.AddFunction("ComputeInternalPara", true);
			function.AddStatement(new VBStatementConst(functionXY.Name + "()"));
			function.AddStatement(new VBStatementConst(functionF.Name + "()"));
		}

		public void SaveAllParaList(VBFunction function)
		{
			this.AllVariables.ForEach(o => function.AddStatement(new VBStatementConst(VBCodeGenMisc.Assigment("AllParaList(" + VBCodeGenMisc.StringLiteral(o.Name) + ")", o.Name))));
		}

		/// <summary>
		/// 输出DbPropertyList中的参数及其值
		/// </summary>
		public void GenOutputProertyListFunction()
		{
			var function = this.AddFunction("GetOutputPropertyList", true);
			function.IsSub = false;
			function.ReturnType = "Dictionary(Of String, Object)";
			function.AddStatement(new VBStatementConst("Dim result As New Dictionary(Of String, Object)"));
			// Only declared variables named in DbPropertyList are returned; a listed name with no
			// matching parameter is skipped.
			foreach (var variable in this.AllVariables.Where(o => this.DbPropertyList.Contains(o.Name)))
			{
				function.AddStatement(new VBStatementConst(VBCodeGenMisc.Assigment("result(" + VBCodeGenMisc.StringLiteral(variable.Name) + ")", variable.Name)));
			}
			function.AddStatement(new VBStatementConst("Return result"));
		}

		private VBFunction AddFunction(string name, bool isOverride)
		{
			// isOverride makes the function both Public and Overrides, so it must match a
			// base-class member; the others are Private helpers.
			var function = new VBFunction(name) { IsPublic = isOverride, IsOverride = isOverride, IsSub = true };
			this.ClassObject.AddFucntion(function);
			return function;
		}

		private string DecorateValue(string variableName, string value)
		{
			// Uses the declared VB type of the variable, so String values get quoted. First throws
			// if Initialize never declared the name.
			return ValueDecorator.Instance().DecorateBomValue(value, this.AllVariables.First(o => o.Name == variableName).Type);
		}
	}
}
