using System;

namespace Swap_Configuration
{
    [Serializable]
    public class GenericTestPlanDocument
    {
        /// <summary>
        /// Holds one root node with no text; the plan tree hangs under it, and the getter returns
        /// this same instance, never a copy.
        /// </summary>
        private System.Windows.Forms.TreeNode _treeNodes;
        public System.Windows.Forms.TreeNode TreeNodes
        {
            get
            {
                return _treeNodes;
            }
        }

        public GenericTestPlanDocument()
        {
            _treeNodes = new System.Windows.Forms.TreeNode();
        }

        /// <summary>
        /// Override to reset state for a fresh run; the base version does nothing and returns 0.
        /// </summary>
        public virtual Int32 createNewTestPlan()
        {
            //used when launching new plan after previous run ended.  in base form current test plan has ended.
            return 0;
        }

    }
}
