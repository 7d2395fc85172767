/*
 * A login control with username and password boxes, an eye button that shows or masks the
 * password, and a padlock button that locks it. The lock is tracked in LockEnabled. Locking masks
 * the password and disables the inputs and the eye button. Unlocking through the padlock clears
 * the password. The lock flag is also passed to DSCCrypto.PSencrypt in EncryptPassword. Any method
 * that changes the mask or the lock calls eyeShow afterwards, so the button images and tooltips
 * match the current state.
 */
using Microsoft.ApplicationInsights.DataContracts;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvveRo.CustomControls
{
    #region 

    public partial class StandardLogin : UserControl
    {
        #region [variables]
        /// <summary>
        /// Set together with the eye button's enabled state wherever that state changes.
        /// </summary>
        private bool beyeShow { get; set; }
        #endregion


        #region[propertys]

        public string Username
        {
            get
            {
                // Leading and trailing spaces are trimmed from the username, while Password
                // returns its text unchanged.
                return this.txtUsername.Text.Trim();
            }
            set
            {
                this.txtUsername.Text = value;
            }
        }

        public string Password
        {
            get
            { return this.txtPassword.Text; }
            set
            { this.txtPassword.Text = value; }
        }


        public int UsernameWidth
        {
            get
            { return this.txtUsername.Width; }
            set
            { this.txtUsername.Width = value; }
        }


        public int UsernameLeft
        {
            get
            { return this.txtUsername.Left; }
            set
            { this.txtUsername.Left = value; }
        }

        public int PasswordLeft
        {
            get
            { return this.txtPassword.Left; }
            set
            { this.txtPassword.Left = value; }
        }

        public int PasswordWidth
        {
            get
            { return this.txtPassword.Width; }
            set
            { this.txtPassword.Width = value; }
        }

        public bool EyeButtonEnabled
        {
            get
            { return this.bEye.Enabled; }
            set
            { this.bEye.Enabled = value; }
        }

        /// <summary>
        /// Setting this directly changes no controls; IsPadLocked and TogglePasswordLock also
        /// update the inputs and the icons.
        /// </summary>
        public bool LockEnabled { get; set; }


        public int bEyeLeft
        {
            get
            { return this.bEye.Left; }
            set
            { this.bEye.Left = value; }
        }


        public int bPadlockLeft
        {
            get
            { return this.bPadlock.Left; }
            set
            { this.bPadlock.Left = value; }
        }

        #endregion


        public void ActivateLogin(bool enabled)
        {
            this.lpassword.Enabled = this.lusername.Enabled = this.bPadlock.Enabled = enabled;
            // The inputs and the eye button also need the lock to be off. Example: enabled=true
            // while locked turns on the labels and padlock but leaves both text boxes and the eye
            // button disabled.
            this.bEye.Enabled = this.txtPassword.Enabled = this.beyeShow = this.txtUsername.Enabled = enabled && !this.LockEnabled;
        }

        public bool IsPadLocked
        {
            get
            {
                return this.LockEnabled;
            }

            set
            {
                    
                // The password is masked again before the inputs change, so a lock never leaves it
                // visible.
                txtPassword.PasswordChar = '*';

                // Locking disables the eye button and both text boxes; unlocking enables them. The
                // labels and padlock are left as they are.
                this.beyeShow = this.bEye.Enabled = this.txtPassword.Enabled = this.txtUsername.Enabled = !value; 
                this.LockEnabled = value;
                this.eyeShow();
            }
        }

        public StandardLogin()
        {
            InitializeComponent();
        }





        /// <summary>
        /// The unmasked password text is sent together with the current lock flag.
        /// </summary>
        public string EncryptPassword()
        {
            DSCCrypto dscCrypto = new DSCCrypto();
            return dscCrypto.PSencrypt(this.Password, this.LockEnabled);
        }


        public void txtPassword_TextChanged(object sender, EventArgs e)
        {
            eyeShow();
        }

        public void SetAuthenticationMethod(int methodIndex)
        {
            // Everything starts disabled; indexes 1, 2 and 3 enable all controls, and any other
            // index (for example 0) leaves them disabled.
            this.bPadlock.Enabled = this.bEye.Enabled = this.txtUsername.Enabled = this.lusername.Enabled = this.txtPassword.Enabled = this.lpassword.Enabled = false;
            switch (methodIndex) {
                case 2:
                    this.bPadlock.Enabled = this.bEye.Enabled = this.txtUsername.Enabled = this.lusername.Enabled = this.txtPassword.Enabled = this.lpassword.Enabled = true;
                    break;
                case 1:
                case 3:
                    this.bPadlock.Enabled = this.bEye.Enabled = this.txtUsername.Enabled = this.lusername.Enabled = this.txtPassword.Enabled = this.lpassword.Enabled = true;
                    break;
            }
            // A lock disables only the eye button here; both text boxes stay enabled for methods 1
            // to 3.
            if (LockEnabled) {
                this.bEye.Enabled = false;
            }
            this.eyeShow();
        }

        /// <summary>
        /// The eye icon follows the mask character and the padlock icon follows LockEnabled; call
        /// this after changing either one.
        /// </summary>
        private void eyeShow()
        {
            if (txtPassword.PasswordChar == '*') {
                this.bEye.Image = Properties.Resources.password_show;
                toolTipBtn.SetToolTip(this.bEye, "Show password");
            } else {
                this.bEye.Image = Properties.Resources.password_hide;
                toolTipBtn.SetToolTip(this.bEye, "Hide password");
            }

            if (LockEnabled) {
                this.bPadlock.Image = Properties.Resources.password_lock;
                toolTipBtn.SetToolTip(this.bPadlock, "Unlock password");
            } else {
                this.bPadlock.Image = Properties.Resources.password_unlock;
                toolTipBtn.SetToolTip(this.bPadlock, "Lock password");
            }
        }

        private void bEye_Click(object sender, EventArgs e)
        {
            if (txtPassword.PasswordChar == '*') {
                // The '\0' character turns off masking, so the password shows as plain text.
                txtPassword.PasswordChar = '\0';
            } else {
                txtPassword.PasswordChar = '*';
            }
            eyeShow();
        }

        private void bPadlock_Click(object sender, EventArgs e)
        {
            if (LockEnabled == false) {
                // The default button is No, so pressing Enter keeps the password unlocked.
                if (MessageBox.Show("Locked passwords cannot be viewed or unlocked. Lock password?", DSC.DSConstantArea.ETLExecutableName, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No) {
                    return;
                }
            } else {
                // Unlocking wipes the password, so a value entered before the lock is never shown
                // again.
                txtPassword.Text = "";
            }
            TogglePasswordLock();
            eyeShow();
        }

        /// <summary>
        /// This flips the lock and sets the controls but does not refresh the icons; callers follow
        /// it with eyeShow, as bPadlock_Click does.
        /// </summary>
        public void TogglePasswordLock()
        {
            LockEnabled = !LockEnabled;
            if (LockEnabled == true) {
                this.bEye.Enabled = this.txtPassword.Enabled = this.txtUsername.Enabled = this.beyeShow = false;
                txtPassword.PasswordChar = '*';
            } else {
                this.bEye.Enabled = this.txtPassword.Enabled = this.txtUsername.Enabled = this.beyeShow = true;
            }
        }
    }
    #endregion
}
