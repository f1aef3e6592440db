/*
 * Provides a borderless, always-on-top popup window, kept off the taskbar, that hides itself when
 * it loses activation; callers put their content in the white, bordered panel that fills it.
 */
using System.Windows.Forms;

namespace CustomControls
{
    public class DropdownForm : Form
    {
        public Panel PanelHost { get; private set; }

        public DropdownForm()
        {
            // 设置窗体样式，使其无边框且不显示在任务栏
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            // Manual placement lets the owner set Location before calling Show.
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            // 当下拉窗体失去焦点时自动隐藏
            Deactivate += (s, e) => { this.Hide(); };

            // 创建一个面板作为下拉内容的容器
            PanelHost = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = System.Drawing.Color.White,
                BorderStyle = BorderStyle.FixedSingle, // 设置边框
            };
            Controls.Add(PanelHost);
        }
    }
}
