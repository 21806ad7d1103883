/*
 * Empty base class that GalaxyData derives from. It adds no members.
 */
using System.Security.Cryptography;
using Amazon.DynamoDBv2.DataModel;

public class IAmazonFunctions
{
}
