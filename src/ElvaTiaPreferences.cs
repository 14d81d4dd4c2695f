/*
 * Lazily created singleton that owns the preferences form and shows it modally.
 */
using System.Windows.Forms;

namespace ElvaTia
{
    class ElvaTiaPreferences
    {
		private static ElvaTiaPreferences instance = null;
		public static ElvaTiaPreferences Instance {
			get {
				lock (typeof(ElvaTiaPreferences)) {
					if (instance == null) {
						instance = new ElvaTiaPreferences();
					}
					return instance;
				}
			}
		}		

		ElvaTiaPreferences() {}

        private Preferences preferencesForm = null;
        
        /// <summary>
        /// FormWasClosed clears the stored reference, so the next call builds a new form.
        /// ShowDialog blocks until that form closes.
        /// </summary>
        public void ShowPreferences() {
            if ((preferencesForm == null) || (preferencesForm.IsDisposed)) {
                preferencesForm = new Preferences();
                preferencesForm.ShowDialog();
            } else {
                preferencesForm.Activate();
            }
        }
        
        public void FormWasClosed() {
            preferencesForm = null;
        }
    }
}
