namespace AI
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.position1 = new System.Windows.Forms.LinkLabel();
            this.position2 = new System.Windows.Forms.LinkLabel();
            this.position3 = new System.Windows.Forms.LinkLabel();
            this.position8 = new System.Windows.Forms.LinkLabel();
            this.position0 = new System.Windows.Forms.LinkLabel();
            this.position4 = new System.Windows.Forms.LinkLabel();
            this.position7 = new System.Windows.Forms.LinkLabel();
            this.position6 = new System.Windows.Forms.LinkLabel();
            this.position5 = new System.Windows.Forms.LinkLabel();
            this.exp = new System.Windows.Forms.Label();
            this.butSolve = new System.Windows.Forms.Button();
            this.outBox = new System.Windows.Forms.TextBox();
            this.assBut = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // position1
            // 
            this.position1.AutoSize = true;
            this.position1.Location = new System.Drawing.Point(59, 46);
            this.position1.Name = "position1";
            this.position1.Size = new System.Drawing.Size(13, 13);
            this.position1.TabIndex = 0;
            this.position1.TabStop = true;
            this.position1.Text = "1";
            this.position1.VisitedLinkColor = System.Drawing.Color.Blue;
            this.position1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.position1_LinkClicked);
            // 
            // position2
            // 
            this.position2.AutoSize = true;
            this.position2.Location = new System.Drawing.Point(95, 46);
            this.position2.Name = "position2";
            this.position2.Size = new System.Drawing.Size(13, 13);
            this.position2.TabIndex = 1;
            this.position2.TabStop = true;
            this.position2.Text = "2";
            this.position2.VisitedLinkColor = System.Drawing.Color.Blue;
            this.position2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.position2_LinkClicked);
            // 
            // position3
            // 
            this.position3.AutoSize = true;
            this.position3.Location = new System.Drawing.Point(133, 46);
            this.position3.Name = "position3";
            this.position3.Size = new System.Drawing.Size(13, 13);
            this.position3.TabIndex = 2;
            this.position3.TabStop = true;
            this.position3.Text = "3";
            this.position3.VisitedLinkColor = System.Drawing.Color.Blue;
            this.position3.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.position3_LinkClicked);
            // 
            // position8
            // 
            this.position8.AutoSize = true;
            this.position8.Location = new System.Drawing.Point(59, 74);
            this.position8.Name = "position8";
            this.position8.Size = new System.Drawing.Size(13, 13);
            this.position8.TabIndex = 3;
            this.position8.TabStop = true;
            this.position8.Text = "8";
            this.position8.VisitedLinkColor = System.Drawing.Color.Blue;
            this.position8.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.position8_LinkClicked);
            // 
            // position0
            // 
            this.position0.AutoSize = true;
            this.position0.Location = new System.Drawing.Point(95, 74);
            this.position0.Name = "position0";
            this.position0.Size = new System.Drawing.Size(12, 13);
            this.position0.TabIndex = 4;
            this.position0.TabStop = true;
            this.position0.Text = "x";
            this.position0.VisitedLinkColor = System.Drawing.Color.Blue;
            this.position0.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.position0_LinkClicked);
            // 
            // position4
            // 
            this.position4.AutoSize = true;
            this.position4.Location = new System.Drawing.Point(133, 74);
            this.position4.Name = "position4";
            this.position4.Size = new System.Drawing.Size(13, 13);
            this.position4.TabIndex = 5;
            this.position4.TabStop = true;
            this.position4.Text = "4";
            this.position4.VisitedLinkColor = System.Drawing.Color.Blue;
            this.position4.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.position4_LinkClicked);
            // 
            // position7
            // 
            this.position7.AutoSize = true;
            this.position7.Location = new System.Drawing.Point(59, 101);
            this.position7.Name = "position7";
            this.position7.Size = new System.Drawing.Size(13, 13);
            this.position7.TabIndex = 6;
            this.position7.TabStop = true;
            this.position7.Text = "7";
            this.position7.VisitedLinkColor = System.Drawing.Color.Blue;
            this.position7.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.position7_LinkClicked);
            // 
            // position6
            // 
            this.position6.AutoSize = true;
            this.position6.Location = new System.Drawing.Point(95, 101);
            this.position6.Name = "position6";
            this.position6.Size = new System.Drawing.Size(13, 13);
            this.position6.TabIndex = 7;
            this.position6.TabStop = true;
            this.position6.Text = "6";
            this.position6.VisitedLinkColor = System.Drawing.Color.Blue;
            this.position6.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.position6_LinkClicked);
            // 
            // position5
            // 
            this.position5.AutoSize = true;
            this.position5.Location = new System.Drawing.Point(133, 101);
            this.position5.Name = "position5";
            this.position5.Size = new System.Drawing.Size(13, 13);
            this.position5.TabIndex = 8;
            this.position5.TabStop = true;
            this.position5.Text = "5";
            this.position5.VisitedLinkColor = System.Drawing.Color.Blue;
            this.position5.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.position5_LinkClicked);
            // 
            // exp
            // 
            this.exp.AutoSize = true;
            this.exp.Location = new System.Drawing.Point(12, 126);
            this.exp.Name = "exp";
            this.exp.Size = new System.Drawing.Size(191, 26);
            this.exp.TabIndex = 9;
            this.exp.Text = "X Represents the blank tile.\r\nClick a link to attempt to swap it with X.";
            this.exp.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // butSolve
            // 
            this.butSolve.Location = new System.Drawing.Point(62, 165);
            this.butSolve.Name = "butSolve";
            this.butSolve.Size = new System.Drawing.Size(75, 23);
            this.butSolve.TabIndex = 10;
            this.butSolve.Text = "Solve";
            this.butSolve.UseVisualStyleBackColor = true;
            this.butSolve.Click += new System.EventHandler(this.butSolve_Click);
            // 
            // outBox
            // 
            this.outBox.Location = new System.Drawing.Point(209, 46);
            this.outBox.Multiline = true;
            this.outBox.Name = "outBox";
            this.outBox.ReadOnly = true;
            this.outBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.outBox.Size = new System.Drawing.Size(197, 155);
            this.outBox.TabIndex = 11;
            this.outBox.WordWrap = false;
            // 
            // assBut
            // 
            this.assBut.Location = new System.Drawing.Point(15, 194);
            this.assBut.Name = "assBut";
            this.assBut.Size = new System.Drawing.Size(177, 23);
            this.assBut.TabIndex = 12;
            this.assBut.Text = "Solve Assignment Combinations";
            this.assBut.UseVisualStyleBackColor = true;
            this.assBut.Click += new System.EventHandler(this.assBut_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(418, 239);
            this.Controls.Add(this.assBut);
            this.Controls.Add(this.outBox);
            this.Controls.Add(this.butSolve);
            this.Controls.Add(this.exp);
            this.Controls.Add(this.position5);
            this.Controls.Add(this.position6);
            this.Controls.Add(this.position7);
            this.Controls.Add(this.position4);
            this.Controls.Add(this.position0);
            this.Controls.Add(this.position8);
            this.Controls.Add(this.position3);
            this.Controls.Add(this.position2);
            this.Controls.Add(this.position1);
            this.Name = "Form1";
            this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "8-Puzzle Solver";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.LinkLabel position1;
        private System.Windows.Forms.LinkLabel position2;
        private System.Windows.Forms.LinkLabel position3;
        private System.Windows.Forms.LinkLabel position8;
        private System.Windows.Forms.LinkLabel position0;
        private System.Windows.Forms.LinkLabel position4;
        private System.Windows.Forms.LinkLabel position7;
        private System.Windows.Forms.LinkLabel position6;
        private System.Windows.Forms.LinkLabel position5;
        private System.Windows.Forms.Label exp;
        private System.Windows.Forms.Button butSolve;
        private System.Windows.Forms.TextBox outBox;
        private System.Windows.Forms.Button assBut;
    }
}
