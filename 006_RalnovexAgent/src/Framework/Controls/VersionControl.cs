/*
 * Edits a four-part System.Version through four NumericUpDown boxes laid side by side, from major
 * to revision. Setting Version writes the parts into the boxes under the updatingUi flag and then
 * raises VersionChanged. A box change or mouse-up rebuilds a Version from all four boxes and
 * assigns it back only when it differs, so the round trip does not loop. The control stays at 234
 * by 21 pixels, and the designer only lets it be moved.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Ralnovex.Agent.Framework.Controls
{
    [Designer(typeof(VersionControlDesigner))]
    public class VersionControl
        : UserControl
    {
        private IContainer components;
        internal NumericUpDown VersionRevisionControl;
        internal NumericUpDown VersionBuildControl;
        internal NumericUpDown VersionMinorControl;
        internal NumericUpDown VersionMajorControl;
        private Version version = new Version(1, 0, 0, 0);
        /// <summary>
        /// Set while UpdateUi writes the boxes, so their ValueChanged events do not rebuild a
        /// Version from a mix of old and new parts.
        /// </summary>
        private bool updatingUi;

        public VersionControl()
        {
            InitializeComponent();
        }

        public event EventHandler VersionChanged;

        protected void OnVersionChanged()
        {
            if (VersionChanged != null)
            {
                VersionChanged(this, EventArgs.Empty);
            }
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // The requested size is ignored so the four 54-pixel boxes fit exactly: they are
            // placed 60 pixels apart, and the last one starts at 180 and ends at 180 + 54 = 234.
            base.SetBoundsCore(x, y, 234, 21, specified);
        }

        [TypeConverter(typeof(VersionPropertyGridConverter))]
        public Version Version
        {
            get { return version; }
            set
            {
                if (value == null)
                {
                    value = new Version(0, 0, 0, 0);
                }
                this.version = value;
                UpdateUi();
                OnVersionChanged();
            }
        }

        private void UpdateUi()
        {
            this.updatingUi = true;
            try
            {
                this.VersionMajorControl.Value = this.Version.Major;
                this.VersionMinorControl.Value = this.Version.Minor;
                // Version.Build and Version.Revision are -1 when the version was made with fewer
                // parts, so clamping them makes new Version(2, 3) show as 2.3.0.0.
                this.VersionBuildControl.Value = Math.Max(0, this.Version.Build);
                this.VersionRevisionControl.Value = Math.Max(0, this.Version.Revision);
            }
            finally
            {
                this.updatingUi = false;
            }
        }

        private void Version_ValueChanged(object sender, EventArgs e)
        {
            if (!this.updatingUi)
            {
                // Reuses the mouse-up handler with null event args, which that handler never
                // reads.
                Version_MouseUp(sender, null);
            }
        }

        private void Version_MouseUp(object sender, MouseEventArgs e)
        {
            var newValue = new Version((int) this.VersionMajorControl.Value, (int) this.VersionMinorControl.Value, (int) this.VersionBuildControl.Value, (int) this.VersionRevisionControl.Value);
            // Skipping equal values keeps VersionChanged from firing twice when a mouse-up follows
            // a ValueChanged that already stored the same version.
            if (newValue != this.version)
            {
                this.Version = newValue;
            }
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.VersionRevisionControl = new System.Windows.Forms.NumericUpDown();
            this.VersionBuildControl = new System.Windows.Forms.NumericUpDown();
            this.VersionMinorControl = new System.Windows.Forms.NumericUpDown();
            this.VersionMajorControl = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize) (this.VersionRevisionControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (this.VersionBuildControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (this.VersionMinorControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (this.VersionMajorControl)).BeginInit();
            this.SuspendLayout();
            //
            //VersionRevisionControl
            //
            this.VersionRevisionControl.Location = new System.Drawing.Point(180, 0);
            this.VersionRevisionControl.Maximum = new decimal(new int[] { 65535, 0, 0, 0});
            this.VersionRevisionControl.Name = "VersionRevisionControl";
            this.VersionRevisionControl.Size = new System.Drawing.Size(54, 20);
            this.VersionRevisionControl.TabIndex = 4;
            this.VersionRevisionControl.MouseUp += new MouseEventHandler(Version_MouseUp);
            this.VersionRevisionControl.ValueChanged += new EventHandler(Version_ValueChanged);
            //
            //VersionBuildControl
            //
            this.VersionBuildControl.Location = new System.Drawing.Point(120, 0);
            this.VersionBuildControl.Maximum = new decimal(new int[] { 65535, 0, 0, 0});
            this.VersionBuildControl.Name = "VersionBuildControl";
            this.VersionBuildControl.Size = new System.Drawing.Size(54, 20);
            this.VersionBuildControl.TabIndex = 3;
            this.VersionBuildControl.MouseUp += new MouseEventHandler(Version_MouseUp);
            this.VersionBuildControl.ValueChanged += new EventHandler(Version_ValueChanged);
            //
            //VersionMinorControl
            //
            this.VersionMinorControl.Location = new System.Drawing.Point(60, 0);
            this.VersionMinorControl.Maximum = new decimal(new int[] { 65535, 0, 0, 0});
            this.VersionMinorControl.Name = "VersionMinorControl";
            this.VersionMinorControl.Size = new System.Drawing.Size(54, 20);
            this.VersionMinorControl.TabIndex = 2;
            this.VersionMinorControl.MouseUp += new MouseEventHandler(Version_MouseUp);
            this.VersionMinorControl.ValueChanged += new EventHandler(Version_ValueChanged);
            //
            //VersionMajorControl
            //
            this.VersionMajorControl.Location = new System.Drawing.Point(0, 0);
            this.VersionMajorControl.Maximum = new decimal(new int[] { 65535, 0, 0, 0});
            this.VersionMajorControl.Name = "VersionMajorControl";
            this.VersionMajorControl.Size = new System.Drawing.Size(54, 20);
            this.VersionMajorControl.TabIndex = 1;
            this.VersionMajorControl.Value = new decimal(new int[] { 1, 0, 0, 0});
            this.VersionMajorControl.MouseUp += new MouseEventHandler(Version_MouseUp);
            this.VersionMajorControl.ValueChanged += new EventHandler(Version_ValueChanged);
            //
            //VersionControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.VersionRevisionControl);
            this.Controls.Add(this.VersionBuildControl);
            this.Controls.Add(this.VersionMinorControl);
            this.Controls.Add(this.VersionMajorControl);
            this.Name = "VersionControl";
            this.Size = new Size(234, 21);
            ((System.ComponentModel.ISupportInitialize) (this.VersionRevisionControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (this.VersionBuildControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (this.VersionMinorControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (this.VersionMajorControl)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }

    internal sealed class VersionControlDesigner : ControlDesigner
    {
        public override SelectionRules SelectionRules
        {
            get { return SelectionRules.Moveable; }
        }
    }
}
