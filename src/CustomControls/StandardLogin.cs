using System;
using System.Windows.Forms;
using EvveRo.RENBELIX;

namespace EvveRo.CustomControls
{
    public partial class StandardLogin : UserControl
    {
        bool beyeShow { get; set; }
        #region auth properties
        #region new
        public string Username
        {
            // The user name is trimmed but the password is not, so spaces typed in a password are
            // kept.
            get { return txtUsername.Text.Trim(); }
            set { txtUsername.Text = value; }
        }

        public string Password
        {
            get { return txtPassword.Text; }
            set { txtPassword.Text = value; }
        }
        public int UsernameWidth
        {
            get { return txtUsername.Width; }
            set { txtUsername.Width = value; }
        }

        public int UsernameLeft
        {
            get { return txtUsername.Left; }
            set { txtUsername.Left = value; }
        }

        public int PasswordLeft
        {
            get { return txtPassword.Left; }
            set { txtPassword.Left = value; }
        }

        public int PasswordWidth
        {
            get { return txtPassword.Width; }
            set { txtPassword.Width = value; }
        }

        public bool EyeButtonEnabled
        {
            get { return bEye.Enabled; }
            set { bEye.Enabled = value; }
        }

        public bool LockEnabled { get; set; }

        public int bEyeLeft
        {
            get { return bEye.Left; }
            set { bEye.Left = value; }
        }

        public int bPadlockLeft
        {
            get { return bPadlock.Left; }
            set { bPadlock.Left = value; }
        }
        #endregion 
        #endregion

        #region auth methods
        public void ActivateLogin(bool enabled)
        {

            // All login inputs are switched together, so no field can stay enabled while the rest
            // are off. The lock keeps the eye button and both text boxes off.
            lpassword.Enabled = lusername.Enabled  = bPadlock.Enabled = enabled;
            bEye.Enabled = beyeShow = txtPassword.Enabled = txtUsername.Enabled = enabled && !LockEnabled;
        }
        public bool IsPadLocked
        {
            get { return LockEnabled; }
            set
            {
                // Setting the lock either way re-masks the password, so the text is never left shown.
                {
                    txtPassword.PasswordChar = '*'; // this statement string to make hide password
                }

                // The eye button and both text boxes are usable only while unlocked.
                bEye.Enabled = beyeShow = txtPassword.Enabled = txtUsername.Enabled = !value;

                LockEnabled = value;

                eyeShow(); // reset the eye image.
            }
        }
        #endregion

        public StandardLogin()
        {
            InitializeComponent();
        }
        public string EncryptPassword()
        {
            DSCCrypto DSCrypto = new DSCCrypto();

            // The current lock flag is passed along with the password; what it changes is decided
            // inside PSencrypt.
            return DSCrypto.PSencrypt(Password, LockEnabled);
        }
        public void txtPassword_TextChanged(object sender, EventArgs e)
        {
            eyeShow();
        }
        #region SharepointFunctions
        public void SetAuthenticationMethod(int methodIndex)
        {
            // Everything is disabled first, so index 0 and any index outside 0 to 3 leave every
            // field off.
            lpassword.Enabled = txtPassword.Enabled = lusername.Enabled = txtUsername.Enabled = bPadlock.Enabled = bEye.Enabled = false;

            //0 Anonymous, 1 NTLM, 2 Forms, 3 Custom
            switch (methodIndex)
            {
                case 0://Anonymous
                    break;
                case 2://Forms
                    lpassword.Enabled = txtPassword.Enabled = bPadlock.Enabled = bEye.Enabled = lusername.Enabled = txtUsername.Enabled = true;
                    break;
                case 1:
                case 3://NTLM and Custom
                    lpassword.Enabled = txtPassword.Enabled = lusername.Enabled = txtUsername.Enabled = bPadlock.Enabled = bEye.Enabled = true;
                    break;
            }

            if (LockEnabled)
                bEye.Enabled = beyeShow = txtPassword.Enabled = txtUsername.Enabled = false;

            eyeShow();
        }
        #endregion
        private void eyeShow()
        {
            // The eye image and tooltip name the action a click will take. A masked password shows
            // "Show password".
            if (txtPassword.PasswordChar == '*')
            {
                bEye.Image = Resources.password_show;
                toolTipBtn.SetToolTip(bEye, "Show password");
            }
            else
            {
                bEye.Image = Resources.password_hide;
                toolTipBtn.SetToolTip(bEye, "Hide password");
            }

            if (LockEnabled)
            {
                bPadlock.Image = Resources.password_lock;
                toolTipBtn.SetToolTip(bPadlock, "Unlock password");
            }
            else
            {
                bPadlock.Image = Resources.password_unlock;
                toolTipBtn.SetToolTip(bPadlock, "Lock password");
            }
        }
        private void bEye_Click(object sender, EventArgs e)
        {
            if (txtPassword.PasswordChar == '*')
                txtPassword.PasswordChar = '\0';
            else
                txtPassword.PasswordChar = '*';

            eyeShow();
        }
        private void bPadlock_Click(object sender, EventArgs e)
        {
            //Lock
            if (!LockEnabled)
            {
                // Locking asks for confirmation and defaults to No, because a locked password
                // cannot be viewed again.
                if (MessageBox.Show("Locked passwords cannot be viewed or unlocked. Lock password?", Settings.Default.gAppCnstETLProdNam, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                    return;
            }
            //Unlock
            else
            {
                // Unlocking wipes the password before the toggle, so a locked value never becomes
                // visible or editable.
                this.txtPassword.Text = "";
            }
            TogglePasswordLock();
            eyeShow();
        }

        public void TogglePasswordLock()
        {
            LockEnabled = !LockEnabled;

            // Locking forces the mask back on. Unlocking leaves it masked until the eye button is
            // used.
            if (LockEnabled)
            {
                bEye.Enabled = beyeShow = txtPassword.Enabled = txtUsername.Enabled = false;
                txtPassword.PasswordChar = '*';
            }
            else
                bEye.Enabled = beyeShow = txtPassword.Enabled = txtUsername.Enabled = true;

        }

    }
}
