/*
 * Routing editor that wires in a routing reference collector and compile manager, each given this
 * editor.
 */
using Jalnovik.EDS.ExcelAddIn.Business.Base;

namespace Jalnovik.EDS.ExcelAddIn.Business.Routing
{
    public class RoutingDbDataSaver : EditorInterface
	{
		public RoutingDbDataSaver()
		{
			this.CollectRefInfo = new RoutingCollectRefInfo(this);
			this.CompileManager = new RoutingCompileManager(this);
		} 
	}
}
