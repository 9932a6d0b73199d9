/*
 * Drives compilation of routing files. ReadData checks the file type and loads the sheet into a
 * RoutingEntity. GetExpand sets Expand from the title's flag, and CompileCode gives the data and
 * compile settings to a RoutingCodeBuilder and returns its source. ReadData must run before the
 * other two, since both read _excelData.
 */
using System;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Jalnovik.EDS.ExcelAddIn.DataEntity.Routing;
using Jalnovik.EDS.ExcelAddIn.Commons;

namespace Jalnovik.EDS.ExcelAddIn.Business.Routing
{
	public class RoutingCompileManager : CompilerMangaerBase
	{
		RoutingEntity _excelData;
		public RoutingCompileManager(EditorInterface data)
			: base(data)
		{
		}
		protected override string CompileCode()
		{
            return new RoutingCodeBuilder()
            {
                CANo = this.CompileData.PCNo,
                FileType = this.CurrentFileType,
                RangeConfigList = this.CompileData.RangeConfigInfo,
                DbPropertyList = this.CompileData.GetDbPropertyList(),
                ExcelData = _excelData,
                IsBlock = this.IsBlock
            }.Compile();
		}
		protected override void GetExpand()
		{
			// A null or empty Expand, or Y in any case with surrounding spaces, gives 1; any other
			// value, such as N, gives 0.
			if (string.IsNullOrEmpty(this._excelData.Title.Expand))
			{
				base.Expand = 1;
				return;
			}
			if (this._excelData.Title.Expand.ToUpper().Trim() == "Y")
			{
				base.Expand = 1;
				return;
			}
			base.Expand = 0;
		}

		protected override void ReadData()
		{
			if (this.CurrentFileType != FileTypeFlag.Routing)
			{
				throw new Exception();
			}
			RoutingEntity routing = new RoutingEntity();
            routing.ReadSheetInfo();
			this._excelData = routing;
		}
	}
}
