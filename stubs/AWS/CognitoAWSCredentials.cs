// Stand-in for the AWS SDK's Amazon.CognitoIdentity.CognitoAWSCredentials (sign-in through a Cognito identity pool):
// asks no service; the identity id is a stable local one (HostSettings "cognito.identity.id", else derived from the
// pool id and the persistent data path, so each install keeps its own), and the keys are fixed local test keys, which
// the local DynamoDB server accepts.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Amazon.Runtime;
using UnityEngine;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : AWSCredentials
    {
        private string m_identityId;

        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
            : this(null, identityPoolId, null, null, region)
        {
        }

        public CognitoAWSCredentials(string accountId, string identityPoolId, string unAuthRoleArn, string authRoleArn, RegionEndpoint region)
        {
            if (string.IsNullOrEmpty(identityPoolId))
            {
                throw new ArgumentNullException(nameof(identityPoolId));
            }
            IdentityPoolId = identityPoolId;
            Region = region;
        }

        public string IdentityPoolId { get; private set; }
        public RegionEndpoint Region { get; private set; }

        public string GetIdentityId()
        {
            if (m_identityId == null)
            {
                string id = HostSettings.Get("cognito.identity.id", null);
                if (string.IsNullOrEmpty(id))
                {
                    string seed = IdentityPoolId + "|" + HostSettings.Get("persistent.data.path", "");
                    byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(seed));
                    string region = Region != null ? Region.SystemName : IdentityPoolId.Split(':')[0];
                    id = region + ":" + new Guid(hash).ToString();
                }
                m_identityId = id;
            }
            return m_identityId;
        }

        public Task<string> GetIdentityIdAsync()
        {
            return Task.FromResult(GetIdentityId());
        }

        public override ImmutableCredentials GetCredentials()
        {
            return new ImmutableCredentials("local", "local", null);
        }
    }
}
