/*
 * Tests read options against a local TestService: pagination through a query parameter, URL
 * variables filled from vault objects linked by a lookup property, and delta timestamp ranges sent
 * as query parameters or headers. Each test inspects the recorded requests as well as the items
 * read, so the shape of each request is checked along with the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fenleno.RestDataProvider.Exceptions;
using MFilesAPI;
using Xunit;

namespace Fenleno.RestObjectTypeConnector.Tests
{
	public class ReadOptionTests
	{
		[Theory]
		[InlineData(2, 0, true, "1 2", "1 2")]
		[InlineData(null, 2, null, "1 2", "1")]
		[InlineData(500, 2, false, "1 2 3 4", "1 3")]
		[InlineData(500, 1, false, "1", null)]
		public void PaginationRequestsPagesInTurn(int? maxPage, int failingPage, bool? stopOnError, string requestedPages, string readIds)
		{
			// Pages 1 to 3 each return one item whose id equals the page number, and later pages
			// return an empty array. failingPage gets status 500, and 0 never fails.
			using var service = new TestService((request, response) =>
			{
				var page = int.Parse(request.Query["page"]);
				response.StatusCode = page == failingPage ? 500 : 200;
				return page <= 3 ? $$"""[ { "id": "{{page}}" } ]""" : "[]";
			});
			// The stopOnError argument becomes the PaginationContinueOnError value, and a null
			// argument leaves that member out.
			var connection = new Connector().Open(Connector.Read(service.Url + "/items", $$"""
				"QueryParameters": [ { "Name": "page", "Value": "1", "IsPagination": true
				  {{(stopOnError == null ? "" : $", \"PaginationContinueOnError\": {stopOnError.ToString().ToLower()}")}}
				  {{(maxPage == null ? "" : $", \"PaginationMaxValue\": {maxPage}")}} }, { "Name": "size", "Value": "1" } ]
				"""));
			string Read() => string.Join(" ", connection.GetItems().Select(i => i.Values[0]));

			// Cases: with max 2, page 3 is never requested. With the member unset, the failure on
			// page 2 ends paging and items 1 are read. With false and a failure on page 2, paging
			// goes on to the empty page 4 and reads 1 3. With a failure on page 1,
			// FetchingResourcesException is thrown.
			if (readIds == null)
				Assert.Throws<FetchingResourcesException>(Read);
			else
				Assert.Equal(readIds, Read());
			Assert.Equal(requestedPages, string.Join(" ", service.Requests.Select(r => r.Query["page"])));
			// The non-pagination parameter is sent unchanged with every page.
			Assert.All(service.Requests, r => Assert.Equal("1", r.Query["size"]));
		}

		[Theory]
		[InlineData("Direct")]
		[InlineData("Indirect")]
		public void UrlVariablesComeFromVaultObjectsAndTheirLookups(string direction)
		{
			// The second customer's DisplayID holds a slash and a space, to check escaping in the
			// path.
			var customers = new[] { new ObjectVersion { ObjectType = 101, ID = 1, DisplayID = "C1" }, new ObjectVersion { ObjectType = 101, ID = 2, DisplayID = "C/2 x" } };
			var projects = new[] { new ObjectVersion { ObjectType = 102, ID = 1, DisplayID = "P1" }, new ObjectVersion { ObjectType = 102, ID = 2, DisplayID = "P2" } };
			for (var i = 0; i < 2; i++)
			{
				// Direct puts the lookup 1001 on each project, pointing at its customer. Indirect
				// puts it on each customer, pointing at its project. Either way the pairs are C1
				// with P1 and C2 with P2.
				var (child, parent) = direction == "Direct" ? (projects[i], customers[i]) : (customers[i], projects[i]);
				child.Lookups[1001] = new List<ObjID> { new ObjID { Type = parent.ObjectType, ID = parent.ID } };
			}
			var vault = new Vault { Guid = Guid.NewGuid().ToString("B"), Objects = customers.Concat(projects).ToList() };
			using var service = new TestService((request, response) => """[ { "id": "1" } ]""");
			var connection = new Connector(vault).Open(Connector.Read(service.Url + "/customers/@customer/projects/@project/tasks", $$"""
				"ChildrenSupport": true, "UrlVariables": [ { "VariableName": "customer", "ObjectType": { "ID": 101 } },
				  { "VariableName": "project", "ObjectType": { "ID": 102 }, "ParentRelationshipProperty": { "ID": 1001 },
				  "ParentRelationshipDirection": "{{direction}}" } ]
				"""), """
				"ColumnDefinitions": [ { "Name": "id", "Type": "string" }, { "Name": "project", "Type": "string", "FromSource": "FromUrl" } ]
				""");

			var items = connection.GetItems().ToList();

			// Only linked pairs produce requests, two rather than four, and the substituted values
			// are percent-encoded.
			Assert.Equal(new[] { "/customers/C1/projects/P1/tasks", "/customers/C%2F2%20x/projects/P2/tasks" }, service.Requests.Select(r => r.Path));
			// The FromUrl column takes the value substituted for @project.
			Assert.Equal(new[] { "P1", "P2" }, items.Select(i => i.Values[1]));
		}

		[Theory]
		[InlineData("Query", false, "since", "")]
		[InlineData("Header", true, "", "X-Since X-Until")]
		public void DeltaRangeGoesToItsLocation(string location, bool endIsSet, string queryNames, string headerNames)
		{
			using var service = new TestService((request, response) => "[]");
			// Query and Header cases differ in whether MaxRange is set: the query case sends only
			// since, and the header case sends X-Since and X-Until.
			var names = location == "Query" ? new[] { "since", "until" } : new[] { "X-Since", "X-Until" };
			var connection = new Connector().Open(Connector.Read(service.Url + "/items", $$"""
				"DeltaEnabled": true, "DeltaRefresh": {
				  "MinRange": { "HttpDataType": "{{location}}", "KeyName": "{{names[0]}}" },
				  "MaxRange": { "IsSet": {{endIsSet.ToString().ToLower()}}, "HttpDataType": "{{location}}", "KeyName": "{{names[1]}}" } }
				"""));
			var since = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);

			connection.SetTimestampRangeToRetrieve(true, since, true, since.AddDays(1));
			connection.GetItems().ToList();

			var request = Assert.Single(service.Requests);
			// Setting a timestamp range makes the result a partial set.
			Assert.True(connection.IsPartialResultSet());
			Assert.Equal(queryNames, string.Join(" ", request.Query.AllKeys));
			Assert.Equal(headerNames, string.Join(" ", request.Headers.AllKeys.Where(k => k.StartsWith("X-"))));
			// The start is sent as local time, formatted without an offset.
			Assert.Equal(since.ToLocalTime().ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture), request.Query["since"] ?? request.Headers["X-Since"]);
		}
	}
}
