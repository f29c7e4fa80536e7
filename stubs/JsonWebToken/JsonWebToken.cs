// Stand-in for the static JWT.JsonWebToken.Encode(payload, key, JwtHashAlgorithm) of an older JWT library,
// the one call XCoinBotSrv.cs makes; the served JWT package's JwtEncoder does the work.
using JWT.Algorithms;
using JWT.Serializers;

namespace JWT
{
    public enum JwtHashAlgorithm
    {
        HS256
    }

    public static class JsonWebToken
    {
        /// <summary>The payload as a signed token "header.payload.signature" (the key's UTF-8 bytes are the secret).</summary>
        public static string Encode(object payload, string key, JwtHashAlgorithm algorithm)
        {
#pragma warning disable 618 // the package marks its fixed-algorithm classes obsolete in favour of factories
            IJwtAlgorithm alg = new HMACSHA256Algorithm();
#pragma warning restore 618
            return new JwtEncoder(alg, new JsonNetSerializer(), new JwtBase64UrlEncoder()).Encode(payload, key);
        }
    }
}
