/*
 * Builds transports with TransportFactory, the HTTP one served by ClientServer and the file one
 * reading a temporary folder. It collects what each raises through ReceiveData and checks the
 * contents. When the source is missing, it checks that nothing is delivered and what is logged.
 */
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Task;
using Xunit;

namespace Lanlavik.PV.Common.Client.Tests;

public class TransportTests
{
    public TransportTests() => ClientServer.Start();

    /// <summary>
    /// The handler is attached before Receive, because data is raised during Receive. Every stream
    /// is read as text into a dictionary keyed by bare file name, and the result of Receive is
    /// returned alongside it.
    /// </summary>
    private static (bool ok, Dictionary<string, string> files) Receive(TransportParametersBase parameters, TaskPVLoggingManager log)
    {
        var files = new Dictionary<string, string>();
        TransportBase transport = new TransportFactory().GetTransport(parameters);
        transport.ReceiveData += (_, e) =>
        {
            foreach (var (name, stream) in e.Datas)
            {
                using var reader = new StreamReader(stream);
                // Only the file name is kept, so the keys do not depend on the temporary folder.
                files[Path.GetFileName(name)] = reader.ReadToEnd();
            }
        };
        return (transport.Receive(log), files);
    }

    [Fact]
    public void Http_transport_receives_the_file_from_the_platform_and_logs_a_missing_one()
    {
        var log = new TaskPVLoggingManager();
        // Parameters "name=plots.csv" is expected to reach the server as the query
        // "?name=plots.csv", which returns the CSV body.
        var (ok, files) = Receive(new HTTPTransportParameters { FileName = "plots.csv", Parameters = "name=plots.csv" }, log);
        Assert.True(ok);
        Assert.Equal("id;name\n1;North", files["plots.csv"]);

        (ok, files) = Receive(new HTTPTransportParameters { FileName = "gone.csv", Parameters = "name=gone.csv" }, log);
        Assert.False(ok);
        Assert.Empty(files);
        Assert.Equal("Common.Message.FileNotFoundTransport", log.TaskPVBusinessLogs.Single().Name);
    }

    [Fact]
    public void File_transport_receives_a_shape_with_its_parts_and_logs_a_missing_file()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        // Only the .shp and .dbf files exist. Receiving the .shp path must also bring its .dbf
        // part.
        File.WriteAllText(Path.Combine(folder, "plots.shp"), "shp");
        File.WriteAllText(Path.Combine(folder, "plots.dbf"), "dbf");
        var log = new TaskPVLoggingManager();

        var (ok, files) = Receive(new FileTransportParameters { FilePath = Path.Combine(folder, "plots.shp") }, log);
        Assert.True(ok);
        Assert.Equal(new[] { "plots.dbf", "plots.shp" }, files.Keys.Order());

        (ok, files) = Receive(new FileTransportParameters { FilePath = Path.Combine(folder, "missing.csv") }, log);
        Assert.False(ok);
        Assert.Empty(files);
        // The root entry is the one whose ParentId is empty. It must carry the Error level and
        // have a child named LogFileNotExist.
        TaskPVBusinessLogging root = log.TaskPVBusinessLogs.Single(l => l.ParentId == Guid.Empty);
        Assert.Equal((int)InfoLevelLog.Error, root.InfoLevel);
        Assert.Contains(log.TaskPVBusinessLogs, l => l.ParentId == root.Id && l.Name == "Core.Import.WizardImportForm.LogFileNotExist");
    }
}
