/*
 * Checks Compat.Call, which calls a method by name. It must choose Near's two-argument Pick over
 * Far's and fill missing arguments with 0, null or the parameter's default. A call with no
 * matching method gives null and warns only once.
 */
using GarsaVik.EffortlessStorage;
using Xunit;

public class CompatTests
{
    public class Near : Far
    {
        public string Pick(int a, int b) => $"near {a} {b}";

        public string Fill(int a, int n, object o, string s = "given") => $"{a} {n} {o ?? "null"} {s}";
    }

    public class Far
    {
        public string Pick(int a) => "far";
    }

    [Fact]
    public void Call_binds_the_nearest_type_and_fills_missing_arguments()
    {
        Assert.Equal("near 3 0", Compat.Call(new Near(), "Pick", 3));
        Assert.Equal("5 0 null given", Compat.Call(new Near(), "Fill", 5));
    }

    [Fact]
    public void Call_answers_null_for_a_missing_method_and_warns_once()
    {
        using var w = new World();
        Assert.Null(Compat.Call(new Near(), "Pick", "text"));
        Assert.Null(Compat.Call(new Near(), "Pick", "text"));
        Assert.Single(w.Output.ToString().Split('\n'), l => l.Contains("Near.Pick not found"));
    }
}
