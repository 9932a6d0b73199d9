/*
 * Three readers, each binding a configured range to an entity type and only forwarding the range
 * info to its base. Part details and title use DataReaderBase; routing table rows use
 * DataReaderBaseForCondition.
 */
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Jalnovik.EDS.ExcelAddIn.DataEntity.Routing;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;

namespace Jalnovik.EDS.ExcelAddIn.Business.Routing
{
	public class RoutingPartDetailInfoReader : DataReaderBase<RoutingPartDetailInfo>
	{
		private List<EntityBase> OwnerEntity { get; set; }
		public RoutingPartDetailInfoReader(EpdRangeInfoDto configRangeInfo)
			: base(configRangeInfo)
		{
		}
	}
    public class RoutingTitleReader : DataReaderBase<TitleCAEntity>
	{
        public RoutingTitleReader(EpdRangeInfoDto configRangeInfo)
			: base(configRangeInfo)
		{
		}
	}
    public class RoutingTableReader : DataReaderBaseForCondition<RoutingTableEntity>
	{
        public RoutingTableReader(EpdRangeInfoDto configRangeInfo)
			: base(configRangeInfo)
		{
		}
	}
}
