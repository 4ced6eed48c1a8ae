/*
 * Tests each service authorization mode against a local TestService: Basic credentials, an API key
 * header, and OAuth2 with token request, reuse and refresh. The handlers decide their answer from
 * the incoming headers or body. The order of service.Requests shows when tokens were fetched and
 * which credentials each call carried.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using Xunit;

namespace Fenleno.RestObjectTypeConnector.Tests
{
	public class AuthorizationTests
	{
		[Fact]
		public void BasicCredentialsAnswerTheChallenge()
		{
			// The handler answers 401 with a Basic challenge unless the header matches ann:pw. Two
			// requests in total means the first call went out without matching credentials and was
			// repeated after the challenge.
			using var service = new TestService((request, response) =>
			{
				if (request.Headers["Authorization"] == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("ann:pw")))
					return """[ { "id": "1" } ]""";
				response.StatusCode = 401;
				response.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
				return "";
			});
			var connection = new Connector().Open(Connector.Read(service.Url + "/items"),
				""" "ServiceAuthorization": "Basic", "BasicServiceCredentials": { "Username": "ann", "Password": "pw" } """);

			Assert.Single(connection.GetItems());
			Assert.Equal(2, service.Requests.Count);
		}

		[Fact]
		public void ApiKeyGoesInItsHeader()
		{
			using var service = new TestService((request, response) => "[]");
			var connection = new Connector().Open(Connector.Read(service.Url + "/items"),
				""" "ServiceAuthorization": "ApiKey", "ApiKeyServiceCredentials": { "HeaderName": "X-Api-Key", "HeaderValue": "k1" } """);

			connection.GetItems().ToList();

			Assert.Equal("k1", Assert.Single(service.Requests).Headers["X-Api-Key"]);
		}

		/// <summary>
		/// With RequestBody the client id and secret are appended to the form. With BasicAuthHeader
		/// they move into a Basic Authorization header, and the username and password stay in the
		/// form.
		/// </summary>
		[Theory]
		[InlineData("ClientCredentials", "RequestBody", "grant_type=client_credentials&scope=read&client_id=app&client_secret=s3", null)]
		[InlineData("Password", "BasicAuthHeader", "grant_type=password&scope=read&username=ann&password=pw", "Basic YXBwOnMz")]
		public void OAuth2TokenIsRequestedAndSent(string grantType, string location, string tokenRequest, string tokenAuthorization)
		{
			using var service = new TestService((request, response) => request.Path == "/token"
				? """{ "access_token": "t1", "expires_in": 3600 }"""
				: "[]");
			var connection = new Connector().Open(Connector.Read(service.Url + "/items"), OAuth2(service.Url, grantType, location));

			connection.GetItems().ToList();

			// Requests[0] is the token request and Requests[1] is the items call that carries the
			// issued token.
			Assert.Equal(tokenRequest, service.Requests[0].Body);
			Assert.Equal(tokenAuthorization, service.Requests[0].Headers["Authorization"]);
			Assert.Equal("Bearer t1", service.Requests[1].Headers["Authorization"]);
		}

		[Fact]
		public void OAuth2TokenIsReusedUntilItExpiresThenRefreshed()
		{
			// grants numbers the refresh tokens, so the first grant issues r1 and the second
			// issues r2.
			var grants = 0;
			using var service = new TestService((request, response) =>
			{
				if (request.Path != "/token")
					return "[]";
				var refreshToken = HttpUtility.ParseQueryString(request.Body)["refresh_token"];
				if (refreshToken == null)
					return $$"""{ "access_token": "t1", "expires_in": 0, "refresh_token": "r{{++grants}}" }""";
				// Refreshing with r1 is refused with 400, while refreshing with r2 succeeds and
				// returns t2 with no new refresh token.
				response.StatusCode = refreshToken == "r1" ? 400 : 200;
				return """{ "access_token": "t2", "expires_in": 3600 }""";
			});
			var connection = new Connector().Open(Connector.Read(service.Url + "/items"), OAuth2(service.Url, "ClientCredentials", "RequestBody"));

			// Trace: call 1 gets t1 and r1 through a client_credentials grant. In call 2, t1 has
			// expired (expires_in 0), the r1 refresh fails, and a new grant gets t1 and r2. Call 3
			// refreshes with r2 to get t2, and call 4 reuses t2. That gives 8 requests in total.
			for (var i = 0; i < 4; i++)
				connection.GetItems().ToList();

			var tokenRequests = service.Requests.Where(r => r.Path == "/token").Select(r => r.Body).ToList();
			Assert.Equal(8, service.Requests.Count);
			Assert.Equal(new[] { "client_credentials", "refresh_token", "client_credentials", "refresh_token" },
				tokenRequests.Select(b => HttpUtility.ParseQueryString(b)["grant_type"]));
			Assert.Equal("grant_type=refresh_token&refresh_token=r2&client_id=app&client_secret=s3", tokenRequests[3]);
			Assert.Equal(new[] { "Bearer t1", "Bearer t1", "Bearer t2", "Bearer t2" },
				service.Requests.Where(r => r.Path == "/items").Select(r => r.Headers["Authorization"]));
		}

		/// <summary>
		/// Builds the OAuth2 members with UseRefreshTokens on, which the refresh test depends on.
		/// </summary>
		private static string OAuth2(string url, string grantType, string location) => $$"""
			"ServiceAuthorization": "OAuth2",
			"Oauth2ServiceCredentials": {
			  "GrantRequest": { "GrantType": "{{grantType}}", "AuthorizationUrl": "{{url}}/token", "ClientId": "app", "ClientSecret": "s3",
			    "Username": "ann", "Password": "pw", "Scope": "read", "CredentialsLocation": "{{location}}" },
			  "GrantResponse": { "UseRefreshTokens": true } }
			""";
	}
}
