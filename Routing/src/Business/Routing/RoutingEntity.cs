/*
 * Holds the data read from a routing sheet. ReadSheetInfo takes the range configs from
 * FileData.Instance and fills each list from the cached entities of its named range. Table rows
 * with several conditions are split into sub-tables by row span, and every row or sub-table gets
 * the part details within its rows. XY tables default to an empty list when no config exists.
 * Serialize and Deserialize persist the whole entity through ReaderHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EDS.ExcelAddIn.DataEntity.Routing;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using System.Drawing;
using Velririx.EDS.EPD.File.Data;

namespace Jalnovik.EDS.ExcelAddIn.Business.Routing
{
	[Serializable]
	public class RoutingEntity : FileEntity
	{
		public TitleCAEntity Title { get; set; }
        public List<InputParameterEntity> InputParameters { get; set; }
        public List<InputParameterEntity> InputParametersMainBranch { get; set; }
        public List<InputParameterEntity> InputParametersBranch { get; set; }
        public List<InternalParameterEntity> InternalParameters { get; set; }
        public List<InternalParameterEntity> InternalParametersMainBranch { get; set; }
        public List<InternalParameterEntity> InternalParametersBranch { get; set; }
        public List<FormulaEntity> FormulaList { get; set; }
		public List<RoutingTableEntity> RoutingTableList { get; set; }
        public List<XYTableEntity> XyTableEntities { get; set; }

        public RoutingEntity()
		{
		}
        public void ReadSheetInfo()
        {
            // Every range config in FileData.Instance is copied into ConfigList before the lookups
            // by name below.
            this.ConfigList = (from o in FileData.Instance.RangeConfigInfoCollections select o.Value).ToList();
            List<EpdRangeInfoDto> config = this.GetRangeConfigByFindName("Title");

            // Only the first title entity is kept; Title is null when the cached list is empty.
            Title = this.GetEntityListFromCache<TitleCAEntity>(config).FirstOrDefault();

            config = this.GetRangeConfigByFindName("Input");
            // Input, InputBranch, Internal and InternalBranch are optional; without a config the
            // property stays as it was, which is null on a new entity.
            if (config != null)
            {
                InputParameters = base.GetEntityListFromCache<InputParameterEntity>(config);
            }
            config = this.GetRangeConfigByFindName("InputBranch");
            if (config != null)
            {
                InputParametersBranch = base.GetEntityListFromCache<InputParameterEntity>(config);
            }


            config = this.GetRangeConfigByFindName("Internal");
            if (config != null)
            {
                InternalParameters = base.GetEntityListFromCache<InternalParameterEntity>(config);
            }
            config = this.GetRangeConfigByFindName("InternalBranch");
            if (config != null)
            {
                InternalParametersBranch = base.GetEntityListFromCache<InternalParameterEntity>(config);
            }
            config = this.GetRangeConfigByFindName("Formula");
            FormulaList = base.GetEntityListFromCache<FormulaEntity>(config);

            config = this.GetRangeConfigByFindName("Table");
            RoutingTableList = base.GetEntityListFromCache<RoutingTableEntity>(config);
            var config2 = this.GetRangeConfigByFindName("PartInfo");
            // Rows with more than one condition are split into one sub-table per condition, and
            // part details are read for each sub-table's rows; other rows read part details over
            // their whole range.
            foreach (var item in RoutingTableList)
            {
                if (item.Condition != null && item.Condition.Count() > 1)
                {
                    this.SegmentConditionResultOnly(item);
                    foreach (var it in item.SubRoutingTableList)
                    {
                        ReadPartDetailRange(this,config2[0], it, config[0].RangeFullInfo.Name);
                    }
                }
                else
                {
                    ReadPartDetailRange(this, config2[0], item, config[0].RangeFullInfo.Name);
                }
            }
            config = this.GetRangeConfigByFindName("XYTable");
            if (config != null)
            {
                XyTableEntities = base.GetEntityListFromCache<XYTableEntity>(config);
            }
            else
            {
                // An empty list keeps XyTableEntities non-null when the sheet has no XY table.
                XyTableEntities = new List<XYTableEntity>();
            }
        }

        static void ReadPartDetailRange(FileEntity sheet, EpdRangeInfoDto rangePartInfo, RoutingTableEntity item, string dependRangeName)
        {
            // Part details come from the PartInfo range, limited to the row range of the given
            // table entry.
            item.PartDetailInfoList = FileEntity.GetEntityListFromCache<RoutingPartDetailInfo>(rangePartInfo, item.RowRange);
        }

        /// <summary>
        /// Splits a multi-condition row into consecutive row blocks, one per condition, each
        /// copying PartNo and BJCode and holding that single condition. A block starts one row
        /// after the previous block ends and spans the gap to the next condition's first result;
        /// the last block ends at the parent's end. Example: parent rows 10 to 20 with results at
        /// rows 10, 13 and 17 give blocks 10-12, 13-16 and 17-20. New blocks are appended to any
        /// existing SubRoutingTableList.
        /// </summary>
        void SegmentConditionResultOnly(RoutingTableEntity tableEntity)
        {
            if (tableEntity.SubRoutingTableList == null)
            {
                tableEntity.SubRoutingTableList = new List<RoutingTableEntity>();
            }

            int i = 0;
            int temp = 0;
            Point point = new Point(0, 0);
            bool first = true;
            foreach (var it in tableEntity.Condition)
            {
                if (!first)
                {
                    temp = tableEntity.SubRoutingTableList.Count - 1;
                }
                RoutingTableEntity newTable = new RoutingTableEntity();
                newTable.PartNo = tableEntity.PartNo;
                newTable.BJCode = tableEntity.BJCode;
                point.X = first ? tableEntity.RowRange.X : tableEntity.SubRoutingTableList[temp].RowRange.Y + 1;
                point.Y = i < tableEntity.Condition.Count - 1 ? point.X + this.GetRowsDistance(tableEntity.Condition, i) - 1 : tableEntity.RowRange.Y;
                newTable.RowRange = new Point(point.X, point.Y);
                newTable.Condition = new List<ConditionResult>();
                newTable.Condition.Add(it);
                tableEntity.SubRoutingTableList.Add(newTable);
                first = false;
                i++;
            }
        }
        /// <summary>
        /// Row gap between the first results of conditions index and index+1, so every condition
        /// needs at least one result.
        /// </summary>
        int GetRowsDistance(List<ConditionResult> listCondi, int index)
        {
            return listCondi[index + 1].Results[0].ValuePoint.Y - listCondi[index].Results[0].ValuePoint.Y;
        }
        public void ReaderTest()
        {
            this.ReadSheetInfo();
        }
        public void Serialize(string filename)
        {
            ReaderHelper.Serialize(filename, this);
        }
        /// <summary>
        /// Returns a new entity read from the file; this instance is not changed.
        /// </summary>
        public RoutingEntity Deserialize(string filename)
        {
            return ReaderHelper.Deserialize<RoutingEntity>(filename);
        }
    }
}
