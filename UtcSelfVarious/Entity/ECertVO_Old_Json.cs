/*
 * Wraps an ECertVO_Old payload with an integer code, a boolean success flag and a message.
 */
namespace UtcSelfVarious.Entity
{
   class ECertVO_Old_Json
    {
        public int code { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
        public ECertVO_Old data { get; set; }
    }
}
