/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
using Newtonsoft.Json;
using System.Net.Http;

using System.Net.Http.Headers;

namespace BelnoLin.HTTPClient
{
    class AttachmentService
    {
        public AttachmentService()
        {
        }
    }
}
