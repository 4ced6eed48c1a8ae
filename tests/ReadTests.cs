/*
 * Tests reading through a local TestService. The first test covers typed column mapping, the
 * JSONPath transformation, expansion of array columns, and the query parameters and headers sent.
 * The second shows that a server error fails the read.
 */
using System;
using System.Linq;
using Fenleno.RestDataProvider.Exceptions;
using Xunit;

namespace Fenleno.RestObjectTypeConnector.Tests
{
	public class ReadTests
	{
		[Fact]
		public void ReadsMappedColumnsOfEachTypeAndExpandsArrays()
		{
			// 61 characters; the item carrying this id does not appear among the items read.
			var longId = new string('x', 61);
			using var service = new TestService((request, response) => $$"""
				{ "data": [
				  { "id": "1", "name": "Alpha", "count": 3, "done": true, "price": 2.5, "due": "2024-05-01T10:00:00",
				    "tags": [ "a", "b" ], "owner": { "phones": [ "111", "222" ] } },
				  { "id": "{{longId}}", "name": "Too long" } ] }
				""");
			// The trailing slash in the URL is dropped, since the request path is /items.
			var connection = new Connector().Open(Connector.Read(service.Url + "/items/", """
				"DataTransformation": true, "DataTransformationExpression": "$.data[*]",
				"QueryParameters": [ { "Name": "active", "Value": "true" } ], "Headers": [ { "Name": "X-Tenant", "Value": "t1" } ]
				"""), """
				"ColumnDefinitions": [
				    { "Name": "id", "Type": "string" }, { "Name": "name", "Type": "string" }, { "Name": "count", "Type": "int" },
				    { "Name": "done", "Type": "bool" }, { "Name": "price", "Type": "double" }, { "Name": "due", "Type": "DateTime" },
				    { "Name": "$.tags[*]", "Type": "array", "NameIsPath": true }, { "Name": "owner.phones.1", "Type": "string" } ]
				""");

			var items = connection.GetItems().ToList();

			// Trace of the first item: count, done, price and due keep their column types.
			// $.tags[*] gives a, and owner.phones.1 picks index 1, which is 222.
			Assert.Equal(new object[] { "1", "Alpha", 3, true, 2.5, new DateTime(2024, 5, 1, 10, 0, 0), "a", "222" },
				Enumerable.Range(0, 8).Select(i => items[0].Values[i]));
			// The array column turns the first item into one item per tag, a and b, both with id
			// 1.
			Assert.Equal(new[] { "a", "b" }, items.Select(i => i.Values[6]));
			Assert.All(items, i => Assert.Equal("1", i.Values[0]));
			var request = Assert.Single(service.Requests);
			Assert.Equal("/items", request.Path);
			Assert.Equal("true", request.Query["active"]);
			Assert.Equal("t1", request.Headers["X-Tenant"]);
		}

		[Fact]
		public void UnsuccessfulStatusFailsTheRead()
		{
			using var service = new TestService((request, response) =>
			{
				response.StatusCode = 500;
				return "";
			});
			var connection = new Connector().Open(Connector.Read(service.Url + "/items"));

			// ToList forces enumeration, so a failure raised while items are produced surfaces
			// inside Assert.Throws.
			Assert.Throws<FetchingResourcesException>(() => connection.GetItems().ToList());
		}
	}
}
