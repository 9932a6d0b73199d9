/*
 * Models VB source as a tree of statements that renders itself as text. VBClass holds imports,
 * fields and functions. A compound statement writes its header and then its children one tab
 * deeper, and VBIf adds its ElseIf and Else parts. The headers of functions, If and ElseIf are
 * rebuilt from their properties on each GenCode call, so the properties can change until
 * rendering. VBCodeGenMisc and ValueDecorator build literals, assignments and condition text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
	/// <summary>
	/// 生成的VB类
	/// </summary>
	public class VBClass
	{
		private readonly List<string> usings = new List<string>();
		private readonly List<VBVariable> variables = new List<VBVariable>();
		private readonly List<VBFunction> functions = new List<VBFunction>();

		public string Name { get; set; }
		public string Namespace { get; set; }
		public string BaseClass { get; set; }
		public bool IsPublic { get; set; }

		/// <summary>
		/// 逻辑块: 生成的类的IsBlock为True
		/// </summary>
		public bool IsBlock { get; set; }
		public VBStatementAnnotation Annotation { get; set; }

		public void AddUsing(string name)
		{
			this.usings.Add(name);
		}

		public void AddVariable(VBVariable variable)
		{
			this.variables.Add(variable);
		}

		public void AddFucntion(VBFunction function)
		{
			this.functions.Add(function);
		}

		public string GenCode()
		{
			var code = new StringBuilder();
			this.usings.ForEach(o => code.AppendLine("Imports " + o));
			code.AppendLine("Namespace " + this.Namespace);
			// Annotation is used without a null check, so it must be set before GenCode;
			// CompilerBase.Initialize sets it.
			this.Annotation.GenCode(code, "\t");
			code.AppendLine(string.Format("\t{0}Class {1}", this.IsPublic ? "Public " : "", this.Name));
			code.AppendLine("\t\tInherits " + this.BaseClass);
			// Every variable becomes a Public field with no initializer, so String fields start as
			// Nothing and Double fields start as 0.
			this.variables.ForEach(o => code.AppendLine(string.Format("\t\tPublic {0} As {1}", o.Name, o.Type)));
			if (this.IsBlock)
			{
				// A block class gets a constructor that sets the base IsBlock property.
				code.AppendLine("\t\tPublic Sub New()").AppendLine("\t\t\tIsBlock = True").AppendLine("\t\tEnd Sub");
			}
			this.functions.ForEach(o => o.GenCode(code, "\t\t"));
			return code.AppendLine("\tEnd Class").AppendLine("End Namespace").ToString();
		}
	}

	/// <summary>
	/// 一行代码
	/// </summary>
	public class VBStatementConst
	{
		public VBStatementConst()
		{
		}

		public VBStatementConst(string constStmt)
		{
			this.ConstStmt = constStmt;
		}

		public string ConstStmt { get; set; }

		public virtual void GenCode(StringBuilder code, string indent)
		{
			code.Append(indent).AppendLine(this.ConstStmt);
		}
	}

	public class VBStatementAnnotation : VBStatementConst
	{
		public VBStatementAnnotation(string annotation)
			: base("' " + annotation)
		{
		}
	}

	/// <summary>
	/// 注释、首行(ConstStmt)及其中的语句
	/// </summary>
	public class VBCompoundStatement : VBStatementConst
	{
		private readonly List<VBStatementConst> statements = new List<VBStatementConst>();

		public VBStatementAnnotation Annotation { get; set; }

		public void AddStatement(VBStatementConst statement)
		{
			this.statements.Add(statement);
		}

		public override void GenCode(StringBuilder code, string indent)
		{
			if (this.Annotation != null)
			{
				this.Annotation.GenCode(code, indent);
			}
			base.GenCode(code, indent);
			// The compound statement writes no closing line of its own; the subclasses add it.
			this.statements.ForEach(o => o.GenCode(code, indent + "\t"));
		}
	}

	public class VBFunction : VBCompoundStatement
	{
		public VBFunction(string name)
		{
			this.Name = name;
		}

		public string Name { get; set; }
		public bool IsPublic { get; set; }
		public bool IsOverride { get; set; }
		public bool IsSub { get; set; }
		public string Parameters { get; set; }
		public string ReturnType { get; set; }

		public VBCompoundStatement Body
		{
			get { return this; }
		}

		public override void GenCode(StringBuilder code, string indent)
		{
			string kind = this.IsSub ? "Sub" : "Function";
			// For example, a public override Sub SetInputParameter renders as Public Overrides Sub
			// SetInputParameter(ByVal name As String, ByVal value As Object). A Function also gets
			// As plus ReturnType.
			this.ConstStmt = string.Format("{0} {1}{2} {3}({4}){5}", this.IsPublic ? "Public" : "Private", this.IsOverride ? "Overrides " : "",
				kind, this.Name, this.Parameters, this.IsSub ? "" : " As " + this.ReturnType);
			base.GenCode(code, indent);
			code.Append(indent).AppendLine("End " + kind);
		}
	}

	public class VBIf : VBCompoundStatement
	{
		private readonly List<VBElseIf> elseIfs = new List<VBElseIf>();

		public string LogicExpression { get; set; }
		public VBElse Else { get; set; }

		public void AddElseIf(VBElseIf elseIf)
		{
			this.elseIfs.Add(elseIf);
		}

		/// <summary>
		/// 第一个分支为If本身, 其后的为ElseIf
		/// </summary>
		public VBCompoundStatement AddBranch(string logicExpression)
		{
			// A fresh If takes the first branch itself and returns itself. Later calls return a
			// new ElseIf, so the caller's statements always go into the branch just added.
			if (this.LogicExpression == null)
			{
				this.LogicExpression = logicExpression;
				return this;
			}
			var elseIf = new VBElseIf { LogicExpression = logicExpression };
			this.AddElseIf(elseIf);
			return elseIf;
		}

		public override void GenCode(StringBuilder code, string indent)
		{
			this.ConstStmt = "If " + this.LogicExpression + " Then";
			base.GenCode(code, indent);
			// ElseIf and Else get the If's own indent, so they line up with it and their
			// statements sit as deep as the If body.
			this.elseIfs.ForEach(o => o.GenCode(code, indent));
			if (this.Else != null)
			{
				this.Else.GenCode(code, indent);
			}
			code.Append(indent).AppendLine("End If");
		}
	}

	public class VBElseIf : VBCompoundStatement
	{
		public string LogicExpression { get; set; }

		public override void GenCode(StringBuilder code, string indent)
		{
			this.ConstStmt = "ElseIf " + this.LogicExpression + " Then";
			base.GenCode(code, indent);
		}
	}

	public class VBElse : VBCompoundStatement
	{
		public VBElse()
		{
			this.ConstStmt = "Else";
		}
	}

	public class VBVariable
	{
		public VBVariable(string name, string type)
		{
			this.Name = name;
			this.Type = type;
		}

		public string Name { get; set; }
		public string Type { get; set; }
	}

	/// <summary>
	/// 保存选出的明细行的变量(RoutingRunItem.Bom)
	/// </summary>
	public class VBBom : VBVariable
	{
		/// <summary>
		/// Always named Bom, matching the Bom list on RoutingRunItem that the generated code fills.
		/// </summary>
		public VBBom()
			: base("Bom", "List(Of Dictionary(Of String, String))")
		{
		}
	}

	public static class SystemVariableList
	{
		public static VBVariable GetPartNumber()
		{
			return new VBVariable("PartNumber", "String");
		}
	}

	public static class BomBaseNonStandardCodeConst
	{
		public const string UNSTANDARD_PARTNO_NOMATCH = "UNSTANDARD_PARTNO_NOMATCH";
	}

	public static class VBCodeGenMisc
	{
		/// <summary>
		/// The two-character operators come first, so &gt;= is matched before &gt;.
		/// </summary>
		private static readonly string[] Operators = { ">=", "<=", "<>", ">", "<", "=" };

		public static string Assigment(string left, string right)
		{
			return left + " = " + right;
		}

		public static string StringLiteral(string value)
		{
			// Embedded quotes are doubled, so a"b becomes "a""b".
			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// 条件的逻辑表达式: 每个参数的条件以运算符开头(默认为=), 空的条件不限制
		/// </summary>
		public static string LogicExpression(ConditionResult condition, List<VBVariable> variables)
		{
			var parts = condition.Conditions.Where(o => !string.IsNullOrWhiteSpace(o.Value)).Select(o =>
			{
				string value = o.Value.Trim();
				// For key Width with value >= 10 on a Double variable, the operator is >= and the
				// rest is 10, giving Width >= 10. A bare abc on a String variable Name gives Name
				// = "abc". An unknown key has no type, so its value stays unquoted.
				string oper = Operators.FirstOrDefault(value.StartsWith) ?? "=";
				var variable = variables.FirstOrDefault(v => v.Name == o.Key);
				string dataType = variable == null ? null : variable.Type;
				return string.Format("{0} {1} {2}", o.Key, oper, ValueDecorator.Instance().DecorateBomValue(value.Substring(value.StartsWith(oper) ? oper.Length : 0).Trim(), dataType));
			}).ToList();
			// When every condition is blank the result is True, so that branch always matches.
			return parts.Count == 0 ? "True" : string.Join(" AndAlso ", parts);
		}
	}

	/// <summary>
	/// 把值写成VB中该类型的值
	/// </summary>
	public class ValueDecorator
	{
		private static readonly ValueDecorator instance = new ValueDecorator();

		public static ValueDecorator Instance()
		{
			return instance;
		}

		public string DecorateBomValue(string value, string dataType)
		{
			// Only the String type is quoted; any other or null type passes the value through as
			// raw expression text.
			return dataType == "String" ? VBCodeGenMisc.StringLiteral(value) : value;
		}
	}
}
