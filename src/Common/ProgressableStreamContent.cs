/*
 * Internal class holding only an empty parameterless constructor and no other members.
 */
using System.Net.Http;
using System.Net.Http.Headers;


namespace IxbeLio.Common
{
    class ProgressableStreamContent
    {
        public ProgressableStreamContent() { }
    }
}
