/*
 * Routing collector of reference info; it only adds an empty overridable
 * SaveEdsCPartNumberReference and forwards the editor to the base.
 */
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.DataEntity.Routing;


namespace Jalnovik.EDS.ExcelAddIn.Business.Routing
{
    class RoutingCollectRefInfo : CollectRefInfo
    {
        public RoutingCollectRefInfo()
        {
        }

		public virtual void SaveEdsCPartNumberReference()
		{
		}
        public RoutingCollectRefInfo(EditorInterface editor):base(editor)
        {
		}
    }
}
