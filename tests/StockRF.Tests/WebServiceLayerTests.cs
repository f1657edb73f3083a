/*
 * Checks the JSON layer between the app and the server's sub-programs. A sub-program's description
 * must be registered by name before parameters can be serialized. Serialization is shaped by that
 * description's groups. Parsed results are read through a WebService wrapper without any network
 * call. Malformed JSON, and fields or columns absent from a result, raise exceptions.
 */
using System;
using com.jallarel.dotnet.stockrf.webservices;
using com.jallarel.dotnet.stockrf.webservices.exceptions;
using com.jallarel.dotnet.stockrf.xamarin.android.webservices;
using Xunit;

namespace StockRF.Tests
{
    // The rules every server call rests on: parameters serialized against the sub-program's
    // description, and the result parsed into fields and tables.
    public class WebServiceLayerTests
    {
        /// <summary>
        /// E1 holds single input fields, E2 is a repeating group with up to 30 lines, and S1 holds
        /// the return code.
        /// </summary>
        const string Description = "<ADXDESC><PRG NAME=\"XTEST\"/>" +
            "<GRP NAME=\"E1\" DIM=\"1\"><FLD NAME=\"XUSER\"/><FLD NAME=\"XSITE\"/><FLD NAME=\"XQTY\"/></GRP>" +
            "<GRP NAME=\"E2\" DIM=\"30\"><FLD NAME=\"XSTOCOU\"/><FLD NAME=\"XQTYENT\"/></GRP>" +
            "<GRP NAME=\"S1\" DIM=\"1\"><FLD NAME=\"XCODRET\"/></GRP></ADXDESC>";

        [Fact]
        public void Parameters_are_serialized_by_the_description_groups()
        {
            // Serialize finds the groups by the sub-program name, so registration has to come
            // first.
            WebServiceManager.AddWebServiceDescription("XTEST", Description);
            var parameters = new SubProgSimpleParams();
            parameters.Set("XUSER", "JDOE");
            parameters.Set("XSITE", (string)null);
            // The expected output writes numbers, here 12.5 and 48231, as JSON strings, and writes
            // the null site as JSON null.
            parameters.Set("XQTY", 12.5m);
            // XNOTLISTED is in no group of the description, so it must be left out of the JSON.
            parameters.Set("XNOTLISTED", "dropped");
            var line = new X3TableLine();
            line.Add("XSTOCOU", 48231L);
            line.Add("XQTYENT", 5m);
            // The table's group name E2 matches the description, so its lines are expected as an
            // array under "E2".
            parameters.Table = new X3Table(30, "E2");
            parameters.Table.Add(line);

            string json = new SubProgSimpleParamsParserJson().Serialize(parameters, "XTEST");

            Assert.Equal("{\"E1\":{\"XUSER\":\"JDOE\",\"XSITE\":null,\"XQTY\":\"12.5\"},\"E2\":[{\"XSTOCOU\":\"48231\",\"XQTYENT\":\"5\"}]}", json);
        }

        [Fact]
        public void Result_gives_fields_tables_and_typed_values()
        {
            var result = new SubProgSimpleResultParserJson().Deserialize("XTEST",
                "{\"E1\":{\"XIGNORED\":\"1\"},\"S1\":{\"XCODRET\":\"0\",\"XMESRET\":\"ok\",\"XFLAG\":\"2\",\"XNO\":\"1\",\"XDAT\":\"20240315\"}," +
                "\"S2\":[{\"XLOC\":\"A01\",\"XQTY\":\"2.5\"},{\"XLOC\":\"B02\",\"XQTY\":\"3\"}]}");
            // The parsed result is attached directly, so the test exercises only the accessors.
            var ws = new WebService("XTEST", new SubProgSimpleParams()) { Result = result };

            Assert.Equal(0, ws.CodeRetour);
            Assert.Equal("ok", ws.MessageRetour);
            // The test expects "2" to read as true and "1" as false.
            Assert.True(ws.GetBoolean("XFLAG"));
            Assert.False(ws.GetBoolean("XNO"));
            // "20240315" is read as year 2024, month 3, day 15.
            Assert.Equal(new DateTime(2024, 3, 15), ws.GetDate("XDAT"));
            // XIGNORED was sent only under E1, and looking it up is expected to throw.
            Assert.Throws<FieldNotFoundInResultWebServiceException>(() => ws.GetField("XIGNORED"));
            // The table comes from the S2 array, with its lines kept in order.
            X3Table table = ws.GetTable();
            Assert.Equal(2, table.Size);
            Assert.Equal("B02", table.Lines[1].Get("XLOC"));
            Assert.Equal(2.5m, table.Lines[0].GetDecimal("XQTY"));
            Assert.Throws<FieldNotFoundInResultWebServiceException>(() => table.Lines[0].Get("XLOT"));
        }

        [Fact]
        public void Return_code_and_message_come_from_the_server_or_default()
        {
            var parser = new SubProgSimpleResultParserJson();
            var refused = parser.Deserialize("XTEST", "{\"S1\":{\"XCODRET\":\"1\",\"XMESRET\":\"Emplacement inconnu\"}}");
            // An empty S1 must fall back to code 0 and an empty message.
            var silent = parser.Deserialize("XTEST", "{\"S1\":{}}");

            Assert.Equal(1, refused.CodeRetour);
            Assert.Equal("Emplacement inconnu", refused.MessageRetour);
            Assert.Equal(0, silent.CodeRetour);
            Assert.Equal("", silent.MessageRetour);
            Assert.Throws<ResultParseWebServiceException>(() => parser.Deserialize("XTEST", "not json"));
        }
    }
}
