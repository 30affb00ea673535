// Stand-in for the Windows firewall's app-container network isolation API (a host that is not
// here): the app containers and their loopback exemptions are kept in a JSON file. Only a test's
// own call hands it to the view model; the program never creates it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Stelliberty.Application.Platform;

namespace Stelliberty.Stubs;

public sealed class JsonAppContainers(string path) : ILoopbackExemptions
{
    public IReadOnlyList<AppContainer> Read() =>
        JsonSerializer.Deserialize<List<AppContainer>>(File.ReadAllText(path)) ?? new List<AppContainer>();

    public void Save(IReadOnlyCollection<string> exemptSids) =>
        File.WriteAllText(path, JsonSerializer.Serialize(Read().Select(c => c with { IsExempt = exemptSids.Contains(c.Sid) }).ToList()));
}
