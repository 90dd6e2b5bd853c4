// Helpers shared by the tests. The engine stand-in keeps one object registry and the console is
// global, so the tests run one at a time.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Host
{
    public static GameObject Child(string name, GameObject parent, Vector3 localPosition)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>Runs the action and returns what it wrote to the console, output and errors.</summary>
    public static string Console(Action action)
    {
        var (output, error) = (System.Console.Out, System.Console.Error);
        var writer = new StringWriter();
        System.Console.SetOut(writer);
        System.Console.SetError(writer);
        try { action(); }
        finally { System.Console.SetOut(output); System.Console.SetError(error); }
        return writer.ToString();
    }
}
