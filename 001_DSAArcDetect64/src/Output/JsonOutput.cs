/*
 * Runs the full detection and prints the result as JSON. It never calls LoadConfig, so its
 * configuration comes from ResizableBarDetection reading Rebar.json.
 */
using DSACustomDetection.ArcDetect;
using System;

namespace DSAArcDetect64.Output
{
    public class JsonOutput : OutputBase
    {
        public JsonOutput(Uri dataUri, string oemName) : base(dataUri, oemName)
        {
        }

        public override void RunDetection()
        {
            var detection = new ResizableBarDetection();
            detection.Detect(out var output, OemName);
            Console.WriteLine(output.SerializeToJson());
        }
    }
}
