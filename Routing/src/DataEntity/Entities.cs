/*
 * Defines the objects that hold rows read from worksheet ranges, all marked [Serializable].
 * EntityBase carries a row span and a column-to-value map. Each subclass adds the fields of one
 * range kind: the title, input and internal parameters, formulas with groups of conditions and
 * results, XY lookup tables, and routing tables. A routing table nests sub tables of its own type
 * and holds routing detail rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
	/// <summary>
	/// 区域中的一行(或几行)数据
	/// </summary>
	[Serializable]
	public class EntityBase
	{
		/// <summary>
		/// 起始行(X)及结束行(Y)
		/// </summary>
		public Point RowRange { get; set; }

		/// <summary>
		/// 列名 -> 单元格的值
		/// </summary>
		public Dictionary<string, string> Data { get; set; }
	}

	[Serializable]
	public class TitleCAEntity : EntityBase
	{
		/// <summary>
		/// The tests treat a blank value here, such as " ", as empty, and compiling then fails with
		/// a title-range error.
		/// </summary>
		public string DocumentNo { get; set; }
		public string Expand { get; set; }
	}

	[Serializable]
	public class ParameterEntity : EntityBase
	{
		public string PropertyName { get; set; }
		public string Alias { get; set; }

		/// <summary>
		/// String, 否则为数值
		/// </summary>
		public string DataType { get; set; }
	}

	/// <summary>
	/// Input and internal parameters add no fields; only the type tells them apart.
	/// </summary>
	[Serializable]
	public class InputParameterEntity : ParameterEntity
	{
	}

	[Serializable]
	public class InternalParameterEntity : ParameterEntity
	{
	}

	/// <summary>
	/// 公式: 无条件时为Data中的Formula列, 有条件时为第一个成立的条件的结果
	/// </summary>
	[Serializable]
	public class FormulaEntity : EntityBase
	{
		/// <summary>
		/// 公式计算的参数
		/// </summary>
		public string PropertyName { get; set; }
		/// <summary>
		/// The entries are checked in list order, and the first whose Conditions all hold supplies
		/// the Results.
		/// </summary>
		public List<ConditionResult> Condition { get; set; }
		public string FormulaDetailLinkupValue { get; set; }

		/// <summary>
		/// 各结果用到的参数
		/// </summary>
		public string[] ValueParams { get; set; }
	}

	/// <summary>
	/// 一组条件(参数 -> 条件)及其结果
	/// </summary>
	[Serializable]
	public class ConditionResult
	{
		public List<ConditionItem> Conditions { get; set; }
		public List<ConditionItem> Results { get; set; }
	}

	[Serializable]
	public class ConditionItem
	{
		public string Key { get; set; }
		public string Value { get; set; }
		public Point ValuePoint { get; set; }
	}

	/// <summary>
	/// XY表: YParameter取X不大于XValues[i]的第一个YValues[i]
	/// </summary>
	[Serializable]
	public class XYTableEntity : EntityBase
	{
		public string XParameter { get; set; }
		public string YParameter { get; set; }
		public List<string> XValues { get; set; }
		public List<string> YValues { get; set; }
	}
}

namespace Jalnovik.EDS.ExcelAddIn.DataEntity.Routing
{
	[Serializable]
	public class RoutingTableEntity : EntityBase
	{
		/// <summary>
		/// Uses the same "String" spelling that ParameterEntity.DataType uses for text, so PartNo
		/// is handled as text and not as a number.
		/// </summary>
		[Compile(DataType = "String")]
		public string PartNo { get; set; }
		public string BJCode { get; set; }
		public List<ConditionResult> Condition { get; set; }
		/// <summary>
		/// Recursive, since each sub table may hold its own sub tables and detail rows. In the test
		/// fixture, sub table 1 of table 1 spans rows 24 to 25, and its two detail rows start at
		/// rows 24 and 25.
		/// </summary>
		public List<RoutingTableEntity> SubRoutingTableList { get; set; }
		public List<RoutingPartDetailInfo> PartDetailInfoList { get; set; }
	}

	/// <summary>
	/// 路由明细行, 其列在Data中
	/// </summary>
	[Serializable]
	public class RoutingPartDetailInfo : EntityBase
	{
	}
}
