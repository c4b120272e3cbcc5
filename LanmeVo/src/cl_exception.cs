using System;

namespace LanmeVo
{
    /// <summary>
    /// A failed request to the eNews service, or its error reply.
    /// </summary>
    public class cl_exception : Exception
    {
        public cl_exception(string as_message) : base(as_message) { }
    }
}
