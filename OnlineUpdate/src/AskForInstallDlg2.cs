/*
 * Shows that an update is ready and lets the user either install now or postpone the next prompt
 * by a fixed delay. The constructor sets the message and caption. The Load handler fills the texts
 * and the six combo entries through UbsSupport and selects the first entry. Changing the selection
 * shows the hint label only for the postponement choices. On OK, the selected index becomes an
 * hour offset, which is stored through Tools.SchreibeUpdateWarteZeit, and the form closes with OK.
 * The caller reads DialogResult and m_bWarten to decide whether to start the installation.
 */
using System;
using System.Windows.Forms;

namespace OnlineUpdate
{
    ////////////////////////////////////////////////////////////////////////////////////
    public partial class AskForInstallDlg2 : System.Windows.Forms.Form
    {
        /// <summary>
        /// True when the user chose a postponement. It is set only in btnOK_Click, so it is
        /// meaningful only after the dialog closed with OK.
        /// </summary>
        public bool m_bWarten;    
   
        /// <summary>
        /// Being private, this constructor leaves the two-argument constructor as the only way for
        /// other classes to create the dialog.
        /// </summary>
        private AskForInstallDlg2()
        {
            this.InitializeComponent();
        }
        ////////////////////////////////////////////////////////////////////////////////////
        public AskForInstallDlg2(string strText, string strCaption)
        {
            this.InitializeComponent();
            // Starts with no result. btnOK_Click sets OK, and the designer's CancelButton supplies
            // Cancel.
            this.DialogResult = System.Windows.Forms.DialogResult.None;
            this.labelText.Text = strText;
            this.Text = strCaption;
            // Hidden at first. Load selects index 0, which keeps it hidden until a postponement
            // entry is picked.
            this.label1.Visible = false;
        }
        ////////////////////////////////////////////////////////////////////////////////////        
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // Index to hours: 1→1, 2→3, 3→24, 4→72, 5→168. For example, index 4 stores now plus 72
            // hours, while index 0 stores nothing and means install now.
            double dAddHours = 0;
            m_bWarten = true;
            switch (this.comboOption.SelectedIndex)
            {
                case 0:
                    // Jetzt updaten.
                    m_bWarten = false;
                    break;
                case 1:
                    // Frühestens in 1 Stunde.
                    dAddHours = 1;
                    break;
                case 2:
                    // Frühestens in 3 Stunden.
                    dAddHours = 3;
                    break;
                case 3:
                    // Frühestens in 1 Tag.
                    dAddHours = 24;
                    break;
                case 4:
                    // Frühestens in 3 Tage. 
                    dAddHours = 3 * 24;
                    break;
                case 5:
                    // Frühestens in 7 Tage.
                    dAddHours = 7 * 24;
                    break;
                // With no selection (-1), the form closes without setting OK, so the caller does
                // not start an installation.
                default:
                    this.Close();
                    return;
            }
            // A failed write of the wait time is ignored. The dialog still returns OK with
            // m_bWarten true, so the caller does not install.
            try
            {
                if (m_bWarten)
                {
                    Tools.SchreibeUpdateWarteZeit(dAddHours);
                }
            }
            catch (System.Exception)
            {
            }
            // Setting OK and then calling Close ends ShowDialog. HandleServerMessage proceeds only
            // on OK with m_bWarten false.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }
        ////////////////////////////////////////////////////////////////////////////////////
        private void AskForInstallDlg_Load(object sender, System.EventArgs e)
        {            
            // Replaces the designer texts with the strings UBSS returns after loading the UBS file
            // named in Constants.
            UbsUtils.UbsSupport ubsobj = new UbsUtils.UbsSupport();
            ubsobj.LoadUBS(Constants.UbsFileName);
            label1.Text = ubsobj.UBSS("!17!Hinweis: Die Installation der Aktualisierung kann jederzeit im Windows Startmenü oder im Allgemeinen Konstruktionsprogramm unter dem Menü Hilfe gestartet werden.");
            btnOK.Text = ubsobj.UBSS("!18!Ja");
            btnCancel.Text = ubsobj.UBSS("!19!Nein");
            //
            this.comboOption.Items.Clear();
            comboOption.Items.Add(ubsobj.UBSS("!20!Jetzt installieren"));
            comboOption.Items.Add(ubsobj.UBSS("!21!Frühestens in 1 Stunde erneut fragen"));
            comboOption.Items.Add(ubsobj.UBSS("!22!Frühestens in 3 Stunden erneut fragen"));
            comboOption.Items.Add(ubsobj.UBSS("!23!Frühestens in 1 Tag erneut fragen"));
            comboOption.Items.Add(ubsobj.UBSS("!24!Frühestens in 3 Tagen erneut fragen"));
            comboOption.Items.Add(ubsobj.UBSS("!25!Frühestens in 7 Tagen erneut fragen"));
            // Selecting index 0 raises SelectedIndexChanged, which hides the hint, and makes
            // install-now the default for the Enter key through AcceptButton.
            comboOption.SelectedIndex = 0;
        }
        ////////////////////////////////////////////////////////////////////////////////////
        private void comboOption_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The hint is shown for every index other than 0.
            if (comboOption.SelectedIndex == 0)
            {
                label1.Visible = false;
            }
            else
            {
                label1.Visible = true;
            }
        }

    }
    ////////////////////////////////////////////////////////////////////////////////////
}
