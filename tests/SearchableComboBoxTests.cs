/*
 * Drives the searchable drop-down as a user would, on a real shown form, sending keys through the
 * protected handlers. ShowBox creates the form and pumps its messages, Open presses Down and finds
 * the visible dropdown with its search box and list, and the tests then type filters and press
 * Enter or Escape to check the selection and closing.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CustomControls;
using Xunit;

namespace brabeTra.Tests
{
    public class SearchableComboBoxTests
    {
        // 测试用的选项：带 text 属性
        public class Item
        {
            public string text { get; set; }
            /// <summary>
            /// The "item " prefix exists only in ToString, so a filter on it tells DisplayMember
            /// matching apart from ToString matching.
            /// </summary>
            public override string ToString() => "item " + text;
        }

        // 像用户按键一样，通过控件自己的 OnKeyDown 触发事件
        private static void Press(Control control, Keys key)
        {
            // OnKeyDown is protected, hence the reflection call.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new KeyEventArgs(key) });
        }

        private static (Form, SearchableComboBox) ShowBox(string displayMember, params string[] texts)
        {
            var box = new SearchableComboBox { DisplayMember = displayMember };
            box.Items.AddRange(texts.Select(t => (object)new Item { text = t }).ToArray());
            var form = new Form();
            form.Controls.Add(box);
            form.Show();
            // Pumps pending messages so the control is laid out before any key arrives.
            Application.DoEvents();
            return (form, box);
        }

        // 按向下键打开下拉窗体，返回其中的搜索框和列表框
        private static (DropdownForm, TextBox, ListBox) Open(SearchableComboBox box)
        {
            Press(box, Keys.Down);
            Application.DoEvents();
            // Because of the Visible filter, Single fails if no dropdown is showing or if more
            // than one is.
            var dropdown = Application.OpenForms.OfType<DropdownForm>().Single(f => f.Visible);
            var controls = dropdown.PanelHost.Controls;
            return (dropdown, controls.OfType<TextBox>().Single(), controls.OfType<ListBox>().Single());
        }

        [Fact]
        public void DownOpensListFilterNarrowsEnterChooses()
        {
            var (form, box) = ShowBox("text", "Beijing", "Shanghai", "Shenzhen", "Guangzhou");
            try
            {
                var (dropdown, filter, list) = Open(box);
                Assert.Equal(4, list.Items.Count);
                Assert.Equal(0, list.SelectedIndex);

                // Matching ignores case: "sHEN" keeps Shenzhen but drops Shanghai, which shares
                // only "Sh".
                filter.Text = "sHEN";
                Assert.Equal(new[] { "Shenzhen" }, list.Items.Cast<Item>().Select(i => i.text));

                // Down in the search box followed by Enter on the list must commit the highlighted
                // match and hide the dropdown.
                Press(filter, Keys.Down);
                Press(list, Keys.Enter);
                Assert.Equal("Shenzhen", ((Item)box.SelectedItem).text);
                Assert.False(dropdown.Visible);
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void NoMatchEscAndToStringFilter()
        {
            var (form, box) = ShowBox("text", "Beijing", "Shanghai", "Shenzhen");
            var (plainForm, plainBox) = ShowBox("", "Beijing", "Shanghai", "Shenzhen");
            try
            {
                // 无匹配项：列表为空，回车不改变选择
                var (dropdown, filter, list) = Open(box);
                // With DisplayMember set, "item" appears in no text value, so the list empties.
                filter.Text = "item";
                Assert.Empty(list.Items);
                var before = box.SelectedItem;
                // Enter on an empty list closes the dropdown without changing the selection.
                Press(list, Keys.Enter);
                Assert.Same(before, box.SelectedItem);
                Assert.False(dropdown.Visible);

                // ESC 关闭下拉窗体，不选择
                (dropdown, filter, list) = Open(box);
                before = box.SelectedItem;
                Press(filter, Keys.Escape);
                Assert.False(dropdown.Visible);
                Assert.Same(before, box.SelectedItem);

                // 失去焦点时隐藏，之后仍可再次打开
                (dropdown, filter, list) = Open(box);
                // Calls OnDeactivate directly to imitate the dropdown losing focus.
                typeof(Form).GetMethod("OnDeactivate", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(dropdown, new object[] { EventArgs.Empty });
                Assert.False(dropdown.Visible);
                (dropdown, filter, list) = Open(box);
                Press(list, Keys.Escape);
                Assert.False(dropdown.Visible);

                // 未设置 DisplayMember 时按 ToString() 过滤
                (dropdown, filter, list) = Open(plainBox);
                // Without DisplayMember each item is matched as "item Beijing" and so on, so "ITEM
                // SH" keeps the two names that start with Sh.
                filter.Text = "ITEM SH";
                Assert.Equal(new[] { "Shanghai", "Shenzhen" }, list.Items.Cast<Item>().Select(i => i.text));
            }
            finally
            {
                form.Dispose();
                plainForm.Dispose();
            }
        }
    }
}
