/*
 * Plain data classes for System.Text.Json binding: a route count, and arrays of province, city and
 * isp entries, each carrying an id, text and province_id.
 */
using System.Text.Json.Serialization;

namespace brabeTra
{
    #region 链路上限

    public class RouteNums
    {
        public int routes { get; set; }
    }
    #endregion
    #region 地区选择

    public class AreaSelect
    {
        public int id { get; set; }
        public string text { get; set; }
        public int province_id { get; set; }
    }
    public class Line
    {
        public AreaSelect[] provinces { get; set; }
        public AreaSelect[] citys { get; set; }
        public AreaSelect[] isp { get; set; }
    }
    #endregion
}
