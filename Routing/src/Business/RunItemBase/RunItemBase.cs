/*
 * Base classes for the generated calculation classes. Inputs are set by name, ComputeInternalPara
 * derives the other parameters, and GetOutputPropertyList returns the chosen results. Routing
 * items also carry a part number and the selected Bom rows.
 */
using System.Collections.Generic;

namespace Jalnovik.EDS.ExcelAddIn.Business.RunItemBase
{
	/// <summary>
	/// 生成的计算类的基类
	/// </summary>
	public abstract class CRunItemBase
	{
		public CRunItemBase()
		{
			this.AllParaList = new Dictionary<string, object>();
		}

		/// <summary>
		/// 部件编号(输入)
		/// </summary>
		public string PartNumber { get; set; }

		public bool IsBlock { get; set; }

		/// <summary>
		/// 所有参数的值
		/// </summary>
		public Dictionary<string, object> AllParaList { get; private set; }

		public abstract void SetInputParameter(string name, object value);

		/// <summary>
		/// 由XY表及公式计算内部参数; 没有公式时无需计算
		/// </summary>
		public virtual void ComputeInternalPara()
		{
		}

		public abstract Dictionary<string, object> GetOutputPropertyList();
	}

	public abstract class RoutingRunItem : CRunItemBase
	{
		public RoutingRunItem()
		{
			// Bom starts empty and has no public setter, so the generated code clears and fills
			// this one list.
			this.Bom = new List<Dictionary<string, string>>();
		}

		/// <summary>
		/// 与部件编号对应的部件号
		/// </summary>
		public string PN { get; set; }

		/// <summary>
		/// 选出的路由明细行
		/// </summary>
		public List<Dictionary<string, string>> Bom { get; private set; }

		public abstract void ComputePNO();

		public abstract void SelectSubPart();
	}
}
