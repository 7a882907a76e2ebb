/*
 * Progress sink that discards every message, for callers wanting silence.
 */
using System;

namespace Renlezo.TemplateCopier
{
    public class NullProgress : IProgress<string>
    {
        public void Report(string value)
        {
        }
    }
}
