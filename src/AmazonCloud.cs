using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;

/// <summary>
/// The game's DynamoDB access. Every call runs on the SDK's async API; Update hands the results
/// back on the main thread, in the order the calls were made. Calls are counted: past
/// amazonServerMaxCallCount they are held back and AskUserAboutAmazonCloudUsage asks whether to
/// allow more (IncreaseServerCallAllowance), so a code loop cannot flood the servers.
/// </summary>
public class AmazonCloud : Singleton<AmazonCloud>
{
    /// <summary>
    /// Calls allowed so far; IncreaseServerCallAllowance raises it by m_callAllowanceStep.
    /// </summary>
    public int amazonServerMaxCallCount = 300;
    public int m_callAllowanceStep = 300;

    private int m_callCount = 0;

    private class Call
    {
        public Func<Task> start;
        public Task task;
        public Action<Exception> deliver;
    }

    private readonly Queue<Call> m_heldCalls = new Queue<Call>();
    private readonly Queue<Call> m_runningCalls = new Queue<Call>();

    /// <summary>
    /// A call is on its way to the server and not answered yet.
    /// </summary>
    public bool hasCallsInFlight
    {
        get { foreach (Call c in m_runningCalls) if (!c.task.IsCompleted) return true; return false; }
    }

    private CognitoAWSCredentials m_credentials;
    private AmazonDynamoDBClient m_client;
    private AmazonDynamoDBClient m_publicClient;
    private DynamoDBContext m_context;
    private Task<string> m_identityTask;
    private string m_identityId;

    private CognitoAWSCredentials credentials
    {
        get
        {
            if (m_credentials == null)
            {
                m_credentials = new CognitoAWSCredentials(HostSettings.Get("cognito.pool.id", "us-east-1:local"), RegionEndpoint.USEast1);
            }
            return m_credentials;
        }
    }

    private static AmazonDynamoDBClient createClient(AWSCredentials awsCredentials)
    {
        var config = new AmazonDynamoDBConfig();
        string url = HostSettings.Get("dynamodb.url", null);
        if (!string.IsNullOrEmpty(url))
        {
            config.ServiceURL = url;
            config.AuthenticationRegion = "us-east-1";
        }
        else
        {
            config.RegionEndpoint = RegionEndpoint.USEast1;
        }
        return new AmazonDynamoDBClient(awsCredentials, config);
    }

    /// <summary>
    /// The player's client, signed with the identity's credentials.
    /// </summary>
    private AmazonDynamoDBClient client
    {
        get
        {
            if (m_client == null)
            {
                m_client = createClient(credentials);
            }
            return m_client;
        }
    }

    /// <summary>
    /// Object persistence for the [DynamoDBTable] classes. Lists are stored as lists (not sets), so
    /// order and repeats survive, e.g. the queued offline events. Each class marks its keys: the SDK
    /// fetches a table's description with a blocking wait on a pool thread, which stalls loads made at once.
    /// </summary>
    private DynamoDBContext context
    {
        get
        {
            if (m_context == null)
            {
                m_context = new DynamoDBContextBuilder()
                    .WithDynamoDBClient(() => client)
                    .ConfigureContext(c =>
                    {
                        c.Conversion = DynamoDBEntryConversion.V2;
                        c.DisableFetchingTableMetadata = true;
                    })
                    .Build();
            }
            return m_context;
        }
    }

    /// <summary>
    /// The client for the given rights: public read-only data (such as the server version, read
    /// before any login) goes through fixed public keys and needs no identity.
    /// </summary>
    private AmazonDynamoDBClient clientFor(GameData.AccessRights rights)
    {
        if (rights != GameData.AccessRights.READONLY_PUBLIC)
        {
            return client;
        }
        if (m_publicClient == null)
        {
            m_publicClient = createClient(new BasicAWSCredentials("local", "local"));
        }
        return m_publicClient;
    }

    /// <summary>
    /// The first call starts fetching the identity; null until it has arrived.
    /// </summary>
    public string getIdentityId()
    {
        if (m_identityId == null)
        {
            if (m_identityTask == null)
            {
                m_identityTask = credentials.GetIdentityIdAsync();
            }
            if (m_identityTask.IsCompleted)
            {
                if (m_identityTask.IsFaulted)
                {
                    Debug.LogError("Identity fetch failed " + m_identityTask.Exception.GetBaseException());
                    m_identityTask = null;
                }
                else
                {
                    m_identityId = m_identityTask.Result;
                }
            }
        }
        return m_identityId;
    }

    public void getItem(GetItemRequest request, Action<AmazonServiceResult<GetItemRequest, GetItemResponse>> callback, GameData.AccessRights rights)
    {
        AmazonDynamoDBClient c = clientFor(rights);
        call(() => c.GetItemAsync(request), (response, e) =>
        {
            if (callback != null) callback(new AmazonServiceResult<GetItemRequest, GetItemResponse>(request, response, e, null));
        });
    }

    public void updateItem(UpdateItemRequest request, Action<AmazonServiceResult<UpdateItemRequest, UpdateItemResponse>> callback)
    {
        AmazonDynamoDBClient c = client;
        call(() => c.UpdateItemAsync(request), (response, e) =>
        {
            if (callback != null) callback(new AmazonServiceResult<UpdateItemRequest, UpdateItemResponse>(request, response, e, null));
        });
    }

    public void scan(ScanRequest request, Action<AmazonServiceResult<ScanRequest, ScanResponse>> callback)
    {
        AmazonDynamoDBClient c = client;
        call(() => c.ScanAsync(request), (response, e) =>
        {
            if (callback != null) callback(new AmazonServiceResult<ScanRequest, ScanResponse>(request, response, e, null));
        });
    }

    /// <summary>
    /// Loads the row of T with the given hash key; Result is null when there is none.
    /// </summary>
    public void loadAsync<T, TKey>(TKey key, Action<AmazonDynamoDBResult<T>, TKey> callback)
    {
        DynamoDBContext ctx = context;
        call(() => ctx.LoadAsync<T>((object)key), (row, e) =>
        {
            postLoad(row);
            callback(new AmazonDynamoDBResult<T>(row, e, key), key);
        });
    }

    public void loadAsync<T, TKey, TRange>(TKey hash, TRange range, Action<AmazonDynamoDBResult<T>, TKey, TRange> callback)
    {
        DynamoDBContext ctx = context;
        call(() => ctx.LoadAsync<T>((object)hash, (object)range), (row, e) =>
        {
            postLoad(row);
            callback(new AmazonDynamoDBResult<T>(row, e, hash), hash, range);
        });
    }

    /// <summary>
    /// Writes the row into the table of T; callback, if any, gets the outcome.
    /// </summary>
    public void saveAsync<T>(T row, Action<AmazonDynamoDBResult> callback = null)
    {
        var preSave = typeof(T).GetMethod("PreSave", Type.EmptyTypes);
        if (preSave != null) preSave.Invoke(row, null);
        DynamoDBContext ctx = context;
        call(async () => { await ctx.SaveAsync<T>(row); return true; }, (done, e) =>
        {
            if (callback != null) callback(new AmazonDynamoDBResult(e, row));
        });
    }

    private static void postLoad<T>(T row)
    {
        if (row == null) return;
        var postLoadMethod = typeof(T).GetMethod("PostLoad", Type.EmptyTypes);
        if (postLoadMethod != null) postLoadMethod.Invoke(row, null);
    }

    private void call<TResult>(Func<Task<TResult>> begin, Action<TResult, Exception> deliver)
    {
        Task<TResult> task = null;
        var c = new Call
        {
            start = () => task = Task.Run(begin),
            deliver = e => deliver(e == null ? task.Result : default(TResult), e),
        };
        m_heldCalls.Enqueue(c);
        startHeldCalls();
    }

    private void startHeldCalls()
    {
        while (m_heldCalls.Count > 0)
        {
            if (m_callCount >= amazonServerMaxCallCount)
            {
                if (GetComponent<AskUserAboutAmazonCloudUsage>() == null)
                {
                    Debug.LogWarning("Amazon call allowance of " + amazonServerMaxCallCount + " used up; " + m_heldCalls.Count + " calls held");
                    gameObject.AddComponent<AskUserAboutAmazonCloudUsage>();
                }
                return;
            }
            m_callCount++;
            Call c = m_heldCalls.Dequeue();
            c.task = c.start();
            m_runningCalls.Enqueue(c);
        }
    }

    public void IncreaseServerCallAllowance()
    {
        amazonServerMaxCallCount += m_callAllowanceStep;
        var dialog = GetComponent<AskUserAboutAmazonCloudUsage>();
        if (dialog != null)
        {
            Destroy(dialog);
        }
        startHeldCalls();
    }

    /// <summary>
    /// Hands finished calls back, oldest first; a call still running holds back the later ones. A
    /// failed call reaches its callback with Exception set. A lost connection is also reported the
    /// way the engine's web layer reports it ("WebException: Network Unavailable"), which PSLog
    /// turns into GameController.connectionLost.
    /// </summary>
    public void Update()
    {
        // A cloud torn down by a restart hands nothing more back: its callers belong to the old game.
        if (m_instance != this) return;
        startHeldCalls();
        while (m_runningCalls.Count > 0 && m_runningCalls.Peek().task.IsCompleted)
        {
            Call c = m_runningCalls.Dequeue();
            Exception e = null;
            if (c.task.IsFaulted)
            {
                e = c.task.Exception.InnerExceptions.Count == 1 ? c.task.Exception.InnerException : c.task.Exception;
            }
            else if (c.task.IsCanceled)
            {
                e = new TaskCanceledException(c.task);
            }

            if (e != null)
            {
                if (isConnectionLost(e))
                {
                    Debug.LogError("WebException: Network Unavailable (" + e.GetBaseException().Message + ")");
                }
                else
                {
                    Debug.LogError("Amazon call failed " + e);
                }
            }

            try
            {
                c.deliver(e);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }

    private static bool isConnectionLost(Exception e)
    {
        if (e == null) return false;
        if (e is HttpRequestException || e is SocketException || e is WebException || e is TimeoutException || e is TaskCanceledException) return true;
        if (e is AggregateException ae)
        {
            foreach (Exception inner in ae.InnerExceptions)
            {
                if (isConnectionLost(inner)) return true;
            }
        }
        return isConnectionLost(e.InnerException);
    }
}

public static class AmazonDynamoDBResultExtensions
{
    /// <summary>
    /// The call succeeded and found a row.
    /// </summary>
    public static bool isValid<T>(this AmazonDynamoDBResult<T> result)
    {
        return result != null && result.Exception == null && result.Result != null;
    }
}
