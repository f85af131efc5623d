namespace LabsakPdfClient
{
    partial class fPdfClient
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lvQue = new System.Windows.Forms.ListView();
            this.colFilename = new System.Windows.Forms.ColumnHeader();
            this.colDocId = new System.Windows.Forms.ColumnHeader();
            this.colDateAdded = new System.Windows.Forms.ColumnHeader();
            this.btnClearQue = new System.Windows.Forms.Button();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.fileWatcher = new System.IO.FileSystemWatcher();
            ((System.ComponentModel.ISupportInitialize)(this.fileWatcher)).BeginInit();
            this.SuspendLayout();
            // 
            // lvQue
            // 
            this.lvQue.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvQue.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colFilename,
            this.colDocId,
            this.colDateAdded});
            this.lvQue.FullRowSelect = true;
            this.lvQue.Location = new System.Drawing.Point(12, 12);
            this.lvQue.Name = "lvQue";
            this.lvQue.Size = new System.Drawing.Size(460, 300);
            this.lvQue.TabIndex = 0;
            this.lvQue.View = System.Windows.Forms.View.Details;
            // 
            // colFilename
            // 
            this.colFilename.Text = "Filnavn";
            this.colFilename.Width = 240;
            // 
            // colDocId
            // 
            this.colDocId.Text = "Dok.id";
            this.colDocId.Width = 70;
            // 
            // colDateAdded
            // 
            this.colDateAdded.Text = "Lagt til";
            this.colDateAdded.Width = 120;
            // 
            // btnClearQue
            // 
            this.btnClearQue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClearQue.Location = new System.Drawing.Point(372, 322);
            this.btnClearQue.Name = "btnClearQue";
            this.btnClearQue.Size = new System.Drawing.Size(100, 27);
            this.btnClearQue.TabIndex = 1;
            this.btnClearQue.Text = "Tøm kø";
            this.btnClearQue.UseVisualStyleBackColor = true;
            this.btnClearQue.Click += new System.EventHandler(this.btnClearQue_Click);
            // 
            // timer
            // 
            this.timer.Interval = 10000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // fileWatcher
            // 
            this.fileWatcher.NotifyFilter = System.IO.NotifyFilters.LastWrite;
            this.fileWatcher.SynchronizingObject = this;
            this.fileWatcher.Changed += new System.IO.FileSystemEventHandler(this.fileWatcher_Changed);
            // 
            // fPdfClient
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 361);
            this.Controls.Add(this.lvQue);
            this.Controls.Add(this.btnClearQue);
            this.Name = "fPdfClient";
            this.Text = "Labsak PDF-klient";
            ((System.ComponentModel.ISupportInitialize)(this.fileWatcher)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView lvQue;
        private System.Windows.Forms.ColumnHeader colFilename;
        private System.Windows.Forms.ColumnHeader colDocId;
        private System.Windows.Forms.ColumnHeader colDateAdded;
        private System.Windows.Forms.Button btnClearQue;
        private System.Windows.Forms.Timer timer;
        private System.IO.FileSystemWatcher fileWatcher;
    }
}
