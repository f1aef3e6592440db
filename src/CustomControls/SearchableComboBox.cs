/*
 * Replaces a combo box's built-in list with a separate popup window that holds a search box above
 * a list box. Clicking the combo toggles the popup, and pressing Down opens it; opening copies the
 * combo's items into the list, sizes the popup to fit, places it under the combo and focuses the
 * search box. Typing re-filters the combo's items by case-insensitive substring, and Click or
 * Enter writes the chosen item back to SelectedItem and hides the popup. The dropdownActive flag
 * records whether the popup counts as open; it is cleared both by closing and by the popup losing
 * activation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControls
{
    public class SearchableComboBox : ComboBox
    {
        private DropdownForm dropdownForm;
        private TextBox filterTextBox;
        private ListBox listBox;
        /// <summary>
        /// Set by OpenDropdown and cleared by CloseDropdown or popup deactivation; mouse clicks
        /// read it to decide between opening and closing.
        /// </summary>
        private bool dropdownActive = false;

        public SearchableComboBox()
        {
            // 设置下拉框为不可编辑样式
            DropDownStyle = ComboBoxStyle.DropDownList;
            DropDownHeight = 1; // 防止默认下拉列表出现
            InitializeDropdownForm();
            // 使用 DropDown 事件来关闭默认弹出的下拉列表
            DropDown += (s, e) =>
            {
                DroppedDown = false;
            };

            // 鼠标按下事件，用于手动触发下拉窗体显示
            MouseDown += SearchableComboBox_MouseDown;

            // 键盘按向下键时手动打开下拉窗体
            KeyDown += SearchableComboBox_KeyDown;
            
        }

        // 重写 OnDropDown 为空，阻止默认行为
        protected override void OnDropDown(EventArgs e)
        {
            // 避免调用 base.OnDropDown(e) 以防止默认下拉行为
        }

        private void InitializeDropdownForm()
        {
            // 创建独立的下拉窗体
            dropdownForm = new DropdownForm();
            // 初始大小可根据需要调整，后面会动态设置
            dropdownForm.Size = new Size(this.Width, 200);
            // This runs alongside the form's own Deactivate handler, which hides it, so the flag
            // follows the popup when focus moves elsewhere.
            dropdownForm.Deactivate += (s, e) =>
            {
                dropdownActive = false;
            };

            // 创建搜索文本框，用于实时过滤下拉项
            filterTextBox = new TextBox()
            {
                Dock = DockStyle.Top,
                Margin = new Padding(0)
            };
            filterTextBox.TextChanged += FilterTextBox_TextChanged;
            filterTextBox.KeyDown += FilterTextBox_KeyDown;

            // 创建列表框，用于显示下拉项
            listBox = new ListBox()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0),
                IntegralHeight = false // 强制 ListBox 紧贴文本框
            };
            // Copies the combo's DisplayMember at construction; OpenDropdown copies it again
            // later, but only when it is non-empty.
            listBox.DisplayMember = this.DisplayMember;
            listBox.Click += ListBox_Click;
            listBox.KeyDown += ListBox_KeyDown;

            // 将搜索文本框和列表框添加到自定义下拉窗体的内容面板中
            dropdownForm.PanelHost.Controls.Add(listBox);
            // Adding the text box after the list box means it is docked first, so it takes the top
            // strip and the Fill-docked list takes the space below it.
            dropdownForm.PanelHost.Controls.Add(filterTextBox);
        }

        private void SearchableComboBox_MouseDown(object sender, MouseEventArgs e)
        {
            // 切换下拉窗体的显示状态
            if (dropdownActive)
                CloseDropdown();
            else
                OpenDropdown();
        }

        private void SearchableComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down)
            {
                // Down only opens the popup; OpenDropdown returns at once if the popup is already
                // open.
                OpenDropdown();
            }
        }

        private void OpenDropdown()
        {
            // 若下拉窗体已经显示则直接返回
            if (dropdownActive) return;

            // 将下拉窗体宽度设置为与下拉框宽度相同
            dropdownForm.Width = this.Width;

            // 清空 ListBox 并根据 ComboBox 的 Items 动态填充
            listBox.BeginUpdate();
            // The list is rebuilt from Items on every open, so items added to the combo since the
            // last open appear and any earlier filtering is dropped.
            listBox.Items.Clear();
            foreach (object item in this.Items)
            {
                listBox.Items.Add(item);
            }
            // 同步显示字段（保持和 ComboBox 的 DisplayMember 一致）
            if (!string.IsNullOrEmpty(this.DisplayMember))
            {
                listBox.DisplayMember = this.DisplayMember;
            }
            listBox.EndUpdate();
            // 如果列表有数据则默认选中第一项
            if (listBox.Items.Count > 0)
                listBox.SelectedIndex = 0;

            // 清空搜索文本框
            filterTextBox.Text = string.Empty;

            // 动态调整下拉窗体的高度：例如最多显示最多 8 个项目 + 文本框高度
            int itemsCount = listBox.Items.Count;
            int visibleItems = itemsCount > 8 ? 8 : itemsCount;
            // Worked example: with 20 items only 8 rows are counted, so a 20-pixel text box and
            // 15-pixel rows give 20 + 8*15 + 12 = 152. With no items, the popup is just the text
            // box height plus 12.
            int containerHeight = filterTextBox.Height + visibleItems * listBox.ItemHeight + 12;
            dropdownForm.Height = containerHeight;

            // 计算下拉窗体显示的位置：放在下拉框的正下方
            Point loc = this.PointToScreen(new Point(0, this.Height));
            // The point (0, Height) is the combo's bottom-left corner in client coordinates; it is
            // converted to screen coordinates because the popup is a top-level window.
            dropdownForm.Location = loc;

            // 显示下拉窗体
            dropdownForm.Show();
            filterTextBox.Focus();
            dropdownActive = true;
        }

        private void CloseDropdown()
        {
            // 隐藏下拉窗体
            if (dropdownForm.Visible)
            {
                dropdownForm.Hide();
                // The flag is cleared here only when the popup was visible; a popup hidden through
                // deactivation already had the flag cleared by the Deactivate handler.
                dropdownActive = false;
            }
        }

        private void FilterTextBox_TextChanged(object sender, EventArgs e)
        {
            // 按照输入内容过滤列表项（不区分大小写）
            string filter = filterTextBox.Text.ToLower();

            listBox.BeginUpdate();
            listBox.Items.Clear();
            foreach (object item in this.Items)
            {
                // 获取项的文本表示，若设置了 DisplayMember 则取该属性值
                string itemText;
                if (!string.IsNullOrEmpty(this.DisplayMember))
                {
                    // 简化处理：假设属性存在直接反射获取
                    itemText = item.GetType().GetProperty(this.DisplayMember)?.GetValue(item)?.ToString() ?? item.ToString();
                }
                else
                {
                    itemText = item.ToString();
                }

                // For example, the filter "ab" keeps an item shown as "Tab", because "tab"
                // contains "ab".
                if (itemText.ToLower().Contains(filter))
                {
                    listBox.Items.Add(item);
                }
            }
            listBox.EndUpdate();

            // 如果筛选后有项则选择第一项
            if (listBox.Items.Count > 0)
                listBox.SelectedIndex = 0;
        }

        private void FilterTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // 如果按下向下键，则将焦点转移至列表框
            if (e.KeyCode == Keys.Down)
            {
                // Moving focus to the list hands Enter and Escape to ListBox_KeyDown, and the
                // first match stays selected.
                listBox.Focus();
            }
            // 如果按下 ESC 键，则关闭下拉窗体
            else if (e.KeyCode == Keys.Escape)
            {
                CloseDropdown();
            }
        }

        private void ListBox_Click(object sender, EventArgs e)
        {
            SelectItem();
        }

        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // 按下回车键选中项
            if (e.KeyCode == Keys.Enter)
            {
                SelectItem();
            }
            // 按下 ESC 键关闭下拉窗体
            else if (e.KeyCode == Keys.Escape)
            {
                CloseDropdown();
            }
        }

        private void SelectItem()
        {
            // 将选中的项目设置到 ComboBox 的 SelectedItem 属性
            if (listBox.SelectedItem != null)
            {
                // The list was filled from this.Items, so the combo can find the chosen object
                // among its own items.
                this.SelectedItem = listBox.SelectedItem;
            }
            // The popup closes even when nothing is selected, for example when the filter leaves
            // the list empty.
            CloseDropdown();
        }
    }
}
