/*
 * Starts a window app from a region JSON file: an optional second argument replaces the NTP
 * server, the Shanghai time is printed and shown in the title, and each region list becomes a
 * searchable drop-down that prints the id and text of the chosen item.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Windows.Forms;
using CustomControls;

namespace brabeTra
{
    internal static class Program
    {
        // 用法：Example.exe <地区 JSON 文件> [NTP 服务器]
        [STAThread]
        private static void Main(string[] args)
        {
            if (args.Length > 1)
            {
                // Set before the time query below, because that query reads this static server
                // name.
                NtpTimeClient.NtpServer = args[1];
            }
            // The JSON path in args[0] is required; only the server argument is optional.
            Line line = JsonSerializer.Deserialize<Line>(File.ReadAllText(args[0]));

            DateTimeOffset time = NtpTimeClient.GetShanghaiTime();
            Console.WriteLine(time.ToString("o"));
            var form = new Form { Text = "Shanghai " + time.ToString("yyyy-MM-dd HH:mm:ss zzz"), Width = 360, Height = 170 };

            // 每个列表一个可搜索下拉框
            AreaSelect[][] lists = { line.provinces, line.citys, line.isp };
            for (int i = 0; i < lists.Length; i++)
            {
                // The boxes stack 35 pixels apart, at tops 10, 45 and 80, inside the
                // 170-pixel-high form.
                var box = new SearchableComboBox { DisplayMember = "text", Left = 10, Top = 10 + i * 35, Width = 260 };
                box.Items.AddRange(lists[i]);
                box.SelectedIndexChanged += (s, e) =>
                {
                    // 选中项变化时输出 id 和 text
                    var item = (AreaSelect)box.SelectedItem;
                    Console.WriteLine(item.id + " " + item.text);
                };
                form.Controls.Add(box);
            }
            Application.Run(form);
        }
    }
}
