using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace Program.Tests.Droid
{
    public class SyncTests
    {
        [Fact]
        public void Sync_brings_new_work_orders_and_date_changes_and_unassigns_the_ones_the_server_no_longer_assigns()
        {
            string data = Path.Combine(Phone.NewStorage(), "serverdata.json"), storage = Phone.NewStorage();
            File.Copy(Path.Combine(Phone.root, "stubs", "Server", "serverdata.json"), data);
            string url = Phone.StartServer(data);
            string first = Phone.RunOn(url, storage, Phone.Register("sync@example.com") + "answer De acuerdo\nanswer Recuerdamelo en 7 dias\nanswer Aceptar\nscreen\n");
            Assert.Contains("row 1: Calle Del Prado 5, 28014, Madrid, Madrid | Fecha: 17/12/2036", first);

            JsonNode d = JsonNode.Parse(File.ReadAllText(data));
            JsonArray orders = d["providers"][0]["workorders"].AsArray();
            JsonNode gone = orders.First(w => (int)w["idmasterdetail"] == 5003), added = gone.DeepClone();
            orders.Remove(gone);
            added["idmasterdetail"] = 5004;
            added["insuredaddress"] = "Calle Mayor 1";
            orders.Add(added);
            orders.First(w => (int)w["idmasterdetail"] == 5002)["appointmentdate"] = "20/12/2036";
            File.WriteAllText(data, d.ToJsonString());

            string second = Phone.RunOn(url, storage, "screen\ntap Sin citar\nscreen\ntap Finalizados\npick pkSeePartByDateFinished Partes desasignados\nscreen\n");
            Assert.Contains("Fecha: 20/12/2036 (Sin citar)", second);
            Assert.Contains("row 1: Calle Mayor 1, 28014, Madrid, Madrid | Fecha: 17/12/2036", second);
            Assert.Contains("row 0: Calle Del Prado 5, 28014, Madrid, Madrid / Estado: Desasignado", second);
        }
    }
}
