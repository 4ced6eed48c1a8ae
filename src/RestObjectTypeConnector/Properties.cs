/*
 * Exposes two fixed RSA key strings in RSAKeyValue XML form through a nested Resources class. Each
 * getter returns the same literal on every access.
 */
namespace Fenleno.RestObjectTypeConnector
{
    public static class Properties
    {
        public static class Resources
        {
            /// <summary>
            /// Holds only a modulus and an exponent, so it carries public key material.
            /// </summary>
            public static string MainLicensePublic
            {
                get
                {
                    return "<RSAKeyValue><Modulus>zt4ThltqpsWJzjXKnamA4WuUSSONjG7DH59R08oVYpOpk+XjOYoyvoiBRzgTx1HsXmCAxicwqU73xo/VOOksV4TKL2qmkDfWohMjvD1sDU256ZLRoUXvql2o5cO3flI2i9x7TbaVgRf1fnClSOkwqpZA5+/TqvQXgACsqSp229U=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                }
            }

            public static string SecondLicensePrivate
            {
                get
                {
                    return "<RSAKeyValue>YOUR_PRIVATE_KEY_XML</RSAKeyValue>";
                }
            }
        }
    }
}
