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

		[Theory]
		[InlineData("ClientCredentials", "RequestBody", "grant_type=client_credentials&scope=read&client_id=app&client_secret=s3", null)]
		[InlineData("ClientCredentials", "BasicAuthHeader", "grant_type=client_credentials&scope=read", "Basic YXBwOnMz")]
		[InlineData("Password", "BasicAuthHeader", "grant_type=password&scope=read&username=ann&password=pw", "Basic YXBwOnMz")]
		public void OAuth2TokenIsRequestedAndSent(string grantType, string location, string tokenRequest, string tokenAuthorization)
		{
			using var service = new TestService((request, response) => request.Path == "/token"
				? """{ "access_token": "t1", "expires_in": 3600 }"""
				: "[]");
			var connection = new Connector().Open(Connector.Read(service.Url + "/items"), OAuth2(service.Url, grantType, location));

			connection.GetItems().ToList();

			Assert.Equal(tokenRequest, service.Requests[0].Body);
			Assert.Equal(tokenAuthorization, service.Requests[0].Headers["Authorization"]);
			Assert.Equal("Bearer t1", service.Requests[1].Headers["Authorization"]);
		}

		[Fact]
		public void OAuth2TokenIsReusedUntilItExpiresThenRefreshed()
		{
			using var service = new TestService((request, response) => request.Path != "/token" ? "[]"
				: HttpUtility.ParseQueryString(request.Body)["grant_type"] == "refresh_token"
					? """{ "access_token": "t2", "expires_in": 3600 }"""
					: """{ "access_token": "t1", "expires_in": 0, "refresh_token": "r1" }""");
			var connection = new Connector().Open(Connector.Read(service.Url + "/items"), OAuth2(service.Url, "ClientCredentials", "RequestBody"));

			for (var i = 0; i < 3; i++)
				connection.GetItems().ToList();

			Assert.Equal(new[] { "/token", "/items", "/token", "/items", "/items" }, service.Requests.Select(r => r.Path));
			Assert.Equal("grant_type=refresh_token&refresh_token=r1&client_id=app&client_secret=s3", service.Requests[2].Body);
			Assert.Equal(new[] { "Bearer t1", "Bearer t2", "Bearer t2" },
				service.Requests.Where(r => r.Path == "/items").Select(r => r.Headers["Authorization"]));
		}

		private static string OAuth2(string url, string grantType, string location) => $$"""
			"ServiceAuthorization": "OAuth2",
			"Oauth2ServiceCredentials": {
			  "GrantRequest": { "GrantType": "{{grantType}}", "AuthorizationUrl": "{{url}}/token", "ClientId": "app", "ClientSecret": "s3",
			    "Username": "ann", "Password": "pw", "Scope": "read", "CredentialsLocation": "{{location}}" },
			  "GrantResponse": { "UseRefreshTokens": true } }
			""";
	}
}
