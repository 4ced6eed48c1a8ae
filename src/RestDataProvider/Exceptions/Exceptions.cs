/*
 * Exception types that carry only a message and no inner exception; FetchingResourcesException
 * reports a refused OAuth2 token request.
 */
using System;

namespace Fenleno.RestDataProvider.Exceptions
{
    public class FetchingResourcesException : Exception
    {
        public FetchingResourcesException(string message) : base(message)
        {
        }
    }

    public class MappingException : Exception
    {
        public MappingException(string message) : base(message)
        {
        }
    }

    public class ApplicationLicenseException : Exception
    {
        public ApplicationLicenseException(string message) : base(message)
        {
        }
    }
}
