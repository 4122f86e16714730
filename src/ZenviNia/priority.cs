/*
 * Lets Grasshopper continue loading this assembly by returning Proceed on load.
 */
using Grasshopper.Kernel;

namespace ZenviNia
{
	public class priority : GH_AssemblyPriority 
	{
        public override GH_LoadingInstruction PriorityLoad()
        {
            return GH_LoadingInstruction.Proceed;
        }
    }
}
