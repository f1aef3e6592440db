/*
 * Checks that the JSON models load from lowercase field names that match their members: a routes
 * count, and a line whose provinces, citys and isp entries each hold id, text and province_id.
 */
using System.Text.Json;
using Xunit;

namespace brabeTra.Tests
{
    public class JsonDatasTests
    {
        [Fact]
        public void DeserializesRouteNumsAndLine()
        {
            var routes = JsonSerializer.Deserialize<RouteNums>("{\"routes\": 5}");
            Assert.Equal(5, routes.routes);

            var line = JsonSerializer.Deserialize<Line>(
                "{\"provinces\": [{\"id\": 31, \"text\": \"上海\", \"province_id\": 0}]," +
                " \"citys\": [{\"id\": 3101, \"text\": \"浦东\", \"province_id\": 31}, {\"id\": 3102, \"text\": \"徐汇\", \"province_id\": 31}]," +
                " \"isp\": [{\"id\": 1, \"text\": \"电信\", \"province_id\": 0}]}");
            Assert.Equal("上海", line.provinces[0].text);
            Assert.Equal(2, line.citys.Length);
            Assert.Equal(3102, line.citys[1].id);
            // Each city's province_id of 31 points back at the province's id.
            Assert.Equal(31, line.citys[1].province_id);
            Assert.Equal("电信", line.isp[0].text);
        }
    }
}
