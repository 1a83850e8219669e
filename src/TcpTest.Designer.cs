namespace TcpTest
{
    partial class TcpTest
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TcpTest));
            this.ClientLabel = new System.Windows.Forms.Label();
            this.ListenerLabel = new System.Windows.Forms.Label();
            this.TcpClientPanel = new System.Windows.Forms.Panel();
            this.ClientIP = new System.Windows.Forms.TextBox();
            this.ClientMessage = new System.Windows.Forms.ComboBox();
            this.ClientLB = new System.Windows.Forms.ListBox();
            this.ClientKill = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.ClientPort = new System.Windows.Forms.TextBox();
            this.ClientConnect = new System.Windows.Forms.Button();
            this.ClientSend = new System.Windows.Forms.Button();
            this.TcpListenerPanel = new System.Windows.Forms.Panel();
            this.ListenerMessage = new System.Windows.Forms.ComboBox();
            this.ListenerKill = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.ListenerPort = new System.Windows.Forms.TextBox();
            this.ListenerListen = new System.Windows.Forms.Button();
            this.ListenerSend = new System.Windows.Forms.Button();
            this.ListenerLB = new System.Windows.Forms.ListBox();
            this.ExceptionNow = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.TcpClientPanel.SuspendLayout();
            this.TcpListenerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ClientLabel
            // 
            this.ClientLabel.AutoSize = true;
            this.ClientLabel.Location = new System.Drawing.Point(10, 5);
            this.ClientLabel.Name = "ClientLabel";
            this.ClientLabel.Size = new System.Drawing.Size(52, 13);
            this.ClientLabel.TabIndex = 0;
            this.ClientLabel.Text = "TcpClient";
            // 
            // ListenerLabel
            // 
            this.ListenerLabel.AutoSize = true;
            this.ListenerLabel.Location = new System.Drawing.Point(454, 5);
            this.ListenerLabel.Name = "ListenerLabel";
            this.ListenerLabel.Size = new System.Drawing.Size(63, 13);
            this.ListenerLabel.TabIndex = 1;
            this.ListenerLabel.Text = "TcpListener";
            // 
            // TcpClientPanel
            // 
            this.TcpClientPanel.BackColor = System.Drawing.Color.White;
            this.TcpClientPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TcpClientPanel.Controls.Add(this.ClientIP);
            this.TcpClientPanel.Controls.Add(this.ClientMessage);
            this.TcpClientPanel.Controls.Add(this.ClientLB);
            this.TcpClientPanel.Controls.Add(this.ClientKill);
            this.TcpClientPanel.Controls.Add(this.label2);
            this.TcpClientPanel.Controls.Add(this.label1);
            this.TcpClientPanel.Controls.Add(this.ClientPort);
            this.TcpClientPanel.Controls.Add(this.ClientConnect);
            this.TcpClientPanel.Controls.Add(this.ClientSend);
            this.TcpClientPanel.Location = new System.Drawing.Point(10, 20);
            this.TcpClientPanel.Name = "TcpClientPanel";
            this.TcpClientPanel.Size = new System.Drawing.Size(430, 539);
            this.TcpClientPanel.TabIndex = 2;
            // 
            // ClientIP
            // 
            this.ClientIP.Location = new System.Drawing.Point(33, 11);
            this.ClientIP.Name = "ClientIP";
            this.ClientIP.Size = new System.Drawing.Size(74, 20);
            this.ClientIP.TabIndex = 1;
            this.ClientIP.Text = "127.0.0.1";
            // 
            // ClientMessage
            // 
            this.ClientMessage.FormattingEnabled = true;
            this.ClientMessage.Location = new System.Drawing.Point(10, 38);
            this.ClientMessage.Name = "ClientMessage";
            this.ClientMessage.Size = new System.Drawing.Size(352, 21);
            this.ClientMessage.TabIndex = 5;
            // 
            // ClientLB
            // 
            this.ClientLB.FormattingEnabled = true;
            this.ClientLB.HorizontalScrollbar = true;
            this.ClientLB.Location = new System.Drawing.Point(10, 70);
            this.ClientLB.Name = "ClientLB";
            this.ClientLB.ScrollAlwaysVisible = true;
            this.ClientLB.Size = new System.Drawing.Size(415, 459);
            this.ClientLB.TabIndex = 7;
            // 
            // ClientKill
            // 
            this.ClientKill.Enabled = false;
            this.ClientKill.Location = new System.Drawing.Point(250, 11);
            this.ClientKill.Name = "ClientKill";
            this.ClientKill.Size = new System.Drawing.Size(30, 21);
            this.ClientKill.TabIndex = 4;
            this.ClientKill.Text = "Kill";
            this.ClientKill.UseVisualStyleBackColor = true;
            this.ClientKill.Click += new System.EventHandler(this.ClientKill_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(113, 15);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(26, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Port";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(17, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "IP";
            // 
            // ClientPort
            // 
            this.ClientPort.Location = new System.Drawing.Point(145, 12);
            this.ClientPort.Name = "ClientPort";
            this.ClientPort.Size = new System.Drawing.Size(38, 20);
            this.ClientPort.TabIndex = 2;
            this.ClientPort.Text = "3456";
            // 
            // ClientConnect
            // 
            this.ClientConnect.Location = new System.Drawing.Point(189, 11);
            this.ClientConnect.Name = "ClientConnect";
            this.ClientConnect.Size = new System.Drawing.Size(55, 21);
            this.ClientConnect.TabIndex = 3;
            this.ClientConnect.Text = "Connect";
            this.ClientConnect.UseVisualStyleBackColor = true;
            this.ClientConnect.Click += new System.EventHandler(this.ClientConnect_Click);
            // 
            // ClientSend
            // 
            this.ClientSend.Enabled = false;
            this.ClientSend.Location = new System.Drawing.Point(375, 42);
            this.ClientSend.Name = "ClientSend";
            this.ClientSend.Size = new System.Drawing.Size(50, 21);
            this.ClientSend.TabIndex = 6;
            this.ClientSend.Text = "Send";
            this.ClientSend.UseVisualStyleBackColor = true;
            this.ClientSend.Click += new System.EventHandler(this.ClientSend_Click);
            // 
            // TcpListenerPanel
            // 
            this.TcpListenerPanel.BackColor = System.Drawing.Color.White;
            this.TcpListenerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TcpListenerPanel.Controls.Add(this.ListenerMessage);
            this.TcpListenerPanel.Controls.Add(this.ListenerKill);
            this.TcpListenerPanel.Controls.Add(this.label3);
            this.TcpListenerPanel.Controls.Add(this.ListenerPort);
            this.TcpListenerPanel.Controls.Add(this.ListenerListen);
            this.TcpListenerPanel.Controls.Add(this.ListenerSend);
            this.TcpListenerPanel.Controls.Add(this.ListenerLB);
            this.TcpListenerPanel.Location = new System.Drawing.Point(446, 20);
            this.TcpListenerPanel.Name = "TcpListenerPanel";
            this.TcpListenerPanel.Size = new System.Drawing.Size(440, 539);
            this.TcpListenerPanel.TabIndex = 3;
            // 
            // ListenerMessage
            // 
            this.ListenerMessage.FormattingEnabled = true;
            this.ListenerMessage.Location = new System.Drawing.Point(10, 38);
            this.ListenerMessage.Name = "ListenerMessage";
            this.ListenerMessage.Size = new System.Drawing.Size(364, 21);
            this.ListenerMessage.TabIndex = 11;
            // 
            // ListenerKill
            // 
            this.ListenerKill.Enabled = false;
            this.ListenerKill.Location = new System.Drawing.Point(250, 11);
            this.ListenerKill.Name = "ListenerKill";
            this.ListenerKill.Size = new System.Drawing.Size(30, 21);
            this.ListenerKill.TabIndex = 10;
            this.ListenerKill.Text = "Kill";
            this.ListenerKill.UseVisualStyleBackColor = true;
            this.ListenerKill.Click += new System.EventHandler(this.ListenerKill_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 15);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(26, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Port";
            // 
            // ListenerPort
            // 
            this.ListenerPort.Location = new System.Drawing.Point(42, 12);
            this.ListenerPort.Name = "ListenerPort";
            this.ListenerPort.Size = new System.Drawing.Size(141, 20);
            this.ListenerPort.TabIndex = 8;
            this.ListenerPort.Text = "3456";
            // 
            // ListenerListen
            // 
            this.ListenerListen.Location = new System.Drawing.Point(189, 11);
            this.ListenerListen.Name = "ListenerListen";
            this.ListenerListen.Size = new System.Drawing.Size(55, 21);
            this.ListenerListen.TabIndex = 9;
            this.ListenerListen.Text = "Listen";
            this.ListenerListen.UseVisualStyleBackColor = true;
            this.ListenerListen.Click += new System.EventHandler(this.ListenerListen_Click);
            // 
            // ListenerSend
            // 
            this.ListenerSend.Enabled = false;
            this.ListenerSend.Location = new System.Drawing.Point(380, 43);
            this.ListenerSend.Name = "ListenerSend";
            this.ListenerSend.Size = new System.Drawing.Size(50, 21);
            this.ListenerSend.TabIndex = 12;
            this.ListenerSend.Text = "Send";
            this.ListenerSend.UseVisualStyleBackColor = true;
            this.ListenerSend.Click += new System.EventHandler(this.ListenerSend_Click);
            // 
            // ListenerLB
            // 
            this.ListenerLB.FormattingEnabled = true;
            this.ListenerLB.HorizontalScrollbar = true;
            this.ListenerLB.Location = new System.Drawing.Point(10, 70);
            this.ListenerLB.Name = "ListenerLB";
            this.ListenerLB.ScrollAlwaysVisible = true;
            this.ListenerLB.Size = new System.Drawing.Size(420, 459);
            this.ListenerLB.TabIndex = 13;
            // 
            // ExceptionNow
            // 
            this.ExceptionNow.Location = new System.Drawing.Point(838, 5);
            this.ExceptionNow.Name = "ExceptionNow";
            this.ExceptionNow.Size = new System.Drawing.Size(39, 13);
            this.ExceptionNow.TabIndex = 14;
            this.ExceptionNow.UseVisualStyleBackColor = true;
            this.ExceptionNow.Click += new System.EventHandler(this.ExceptionNow_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(745, 5);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(87, 13);
            this.label4.TabIndex = 5;
            this.label4.Text = "Throw Exception";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(14, 567);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(73, 13);
            this.label5.TabIndex = 15;
            this.label5.Text = "Valid Ctrl Char";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(101, 565);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(244, 13);
            this.label6.TabIndex = 16;
            this.label6.Text = "<STX>,<ETX>,<ACK>,<NAK>,<ENQ>,<CR>,<LF>";
            // 
            // TcpTest
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ClientSize = new System.Drawing.Size(898, 587);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.ExceptionNow);
            this.Controls.Add(this.ListenerLabel);
            this.Controls.Add(this.ClientLabel);
            this.Controls.Add(this.TcpListenerPanel);
            this.Controls.Add(this.TcpClientPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "TcpTest";
            this.Text = "TcpTest (Exclusive Use Only for quaroMex -- Version 1.1)";
            this.Load += new System.EventHandler(this.TcpTest_Load);
            this.TcpClientPanel.ResumeLayout(false);
            this.TcpClientPanel.PerformLayout();
            this.TcpListenerPanel.ResumeLayout(false);
            this.TcpListenerPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label ClientLabel;
        private System.Windows.Forms.Label ListenerLabel;
        private System.Windows.Forms.Panel TcpClientPanel;
        private System.Windows.Forms.Panel TcpListenerPanel;
        private System.Windows.Forms.Button ClientSend;
        private System.Windows.Forms.Button ListenerSend;
        private System.Windows.Forms.Button ClientConnect;
        private System.Windows.Forms.Button ListenerListen;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox ClientPort;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox ListenerPort;
        private System.Windows.Forms.Button ListenerKill;
        private System.Windows.Forms.Button ClientKill;
        private System.Windows.Forms.Button ExceptionNow;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ListBox ClientLB;
        private System.Windows.Forms.ListBox ListenerLB;
        private System.Windows.Forms.ComboBox ListenerMessage;
        private System.Windows.Forms.ComboBox ClientMessage;
        private System.Windows.Forms.TextBox ClientIP;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
    }
}
