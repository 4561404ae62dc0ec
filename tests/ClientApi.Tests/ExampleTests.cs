/*
 * Runs the example assembly's program in-process against the fixture's server and checks what it
 * prints: one file path per line on success, or one refusal line and a non-zero exit code when the
 * password is wrong.
 */
using System.Reflection;

namespace ClientApi.Tests;

public class ExampleTests(StubServerFixture server) : IClassFixture<StubServerFixture>
{
    private (int ExitCode, string[] Lines) RunExample(string password)
    {
        var output = new StringWriter();
        // Both console streams are saved here and restored in finally, so later tests do not keep
        // writing into this StringWriter.
        var (stdout, stderr) = (Console.Out, Console.Error);
        Console.SetOut(output);
        Console.SetError(output);
        try
        {
            // The outer array is Invoke's argument list, holding the one string[] the entry point
            // takes; the cast needs that entry point to return int.
            var exitCode = (int)Assembly.Load("example").EntryPoint.Invoke(null, [new[] { server.Uri.ToString(), StubServerFixture.Admin, password }]);
            return (exitCode, output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries));
        }
        finally
        {
            Console.SetOut(stdout);
            Console.SetError(stderr);
        }
    }

    [Fact]
    public void Example_PrintsThePathsOfFilesHoldingTheTemplateNameAndTheValue()
    {
        var (exitCode, lines) = RunExample(StubServerFixture.AdminPassword);

        Assert.Equal(0, exitCode);
        Assert.Equal(2, lines.Length);
        Assert.All(lines, path => Assert.Contains("Customer = Acme Inc.", File.ReadAllText(path)));
        Assert.Contains("Example report", File.ReadAllText(lines[0]));
        Directory.Delete(Path.GetDirectoryName(lines[0]), true);
    }

    [Fact]
    public void Example_WithWrongPassword_EndsWithOneLineAndNonZeroExit()
    {
        var (exitCode, lines) = RunExample("wrong");

        Assert.NotEqual(0, exitCode);
        Assert.Contains("refused", Assert.Single(lines));
    }
}
