/*
 * Holds the main window's saved layout: its form state, object tree width and top height. LoadData
 * reads these and SaveData writes them through RegistryWork under fixed value names.
 */
using System.Windows.Forms;
using SpmEngine;

namespace SpmGuiExe
{
    internal class RegistryOptions
    {
        public FormState MainFormState;

        public int ObjectTreeWidth;

        public int TopHeight;

        /// <summary>
        /// Uses the same three names as SaveData, so saved values come back on the next load; each
        /// call opens and disposes its own RegistryWork.
        /// </summary>
        public void LoadData ()
        {
            using (RegistryWork reg = new RegistryWork())
            {                
                MainFormState = reg.GetFormState ("MainFormState");
                ObjectTreeWidth = reg.GetInt ("ObjectTreeWidth", 0);
                TopHeight = reg.GetInt ("TopHeight", 0);
            }
        }

        public void SaveData ()
        {
            using (RegistryWork reg = new RegistryWork())
            {
                reg.SetValue ("MainFormState", MainFormState);
                reg.SetValue ("ObjectTreeWidth", ObjectTreeWidth);
                reg.SetValue ("TopHeight", TopHeight);
            }
        }
    }
}
