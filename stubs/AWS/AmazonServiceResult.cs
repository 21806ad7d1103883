// Stand-in for the AWS SDK's callback result types of the engine build (Amazon.Runtime.AmazonServiceResult and
// Amazon.DynamoDBv2.AmazonDynamoDBResult, with their callback delegates): plain holders of a request, its response
// or result, the exception if the call failed, and the caller's state.
using System;
using Amazon.Runtime;

namespace Amazon.Runtime
{
    public class AmazonServiceResult<TRequest, TResponse>
        where TRequest : AmazonWebServiceRequest
        where TResponse : AmazonWebServiceResponse
    {
        public AmazonServiceResult(TRequest request, TResponse response, Exception exception, object state)
        {
            Request = request;
            Response = response;
            Exception = exception;
            State = state;
        }

        public TRequest Request { get; set; }
        public TResponse Response { get; set; }
        public Exception Exception { get; set; }
        public object State { get; set; }
    }

    public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> result)
        where TRequest : AmazonWebServiceRequest
        where TResponse : AmazonWebServiceResponse;
}

namespace Amazon.DynamoDBv2
{
    public class AmazonDynamoDBResult
    {
        public AmazonDynamoDBResult(Exception exception, object state)
        {
            Exception = exception;
            State = state;
        }

        public Exception Exception { get; set; }
        public object State { get; set; }
    }

    public class AmazonDynamoDBResult<T> : AmazonDynamoDBResult
    {
        public AmazonDynamoDBResult(T result, Exception exception, object state) : base(exception, state)
        {
            Result = result;
        }

        public T Result { get; set; }
    }

    public delegate void AmazonDynamoDBCallback(AmazonDynamoDBResult result);

    public delegate void AmazonDynamoDBCallback<T>(AmazonDynamoDBResult<T> result);
}
