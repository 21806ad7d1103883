/*
 * Stores replay records in DynamoDB, spreading them over three tables that rotate every fourteen
 * days by timestamp. saveReplay copies ts, id and dt into the subclass bound to the chosen table
 * and saves it asynchronously, while loadReplay derives the same table from ts and hands the
 * loaded record to the callback. The data property presents dt as a length-prefixed gzip buffer,
 * compressing on set and decompressing on get.
 */
using System.Linq;
using System.IO;
using System;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2;
using Ionic.Zlib;

[DynamoDBTable( "replay0" )]
public class ReplayAWS0 : ReplayAWS {

}

[DynamoDBTable( "replay1" )]
public class ReplayAWS1 : ReplayAWS {

}

[DynamoDBTable( "replay2" )]
public class ReplayAWS2 : ReplayAWS {

}

/////////////////////////////////////////////
[System.Serializable]
public class ReplayAWS : IAmazonFunctions, ICloneable {
    public static void saveReplay( ReplayAWS aws ) {
        // 60 * 60 * 24 * 14 is 1209600 seconds, so ts 1209600 gives 1 and replay1, and ts 3628800
        // gives 3 % 3 = 0 and replay0, meaning each table is reused every 42 days.
        switch ( aws.ts / ( 60 * 60 * 24 * 14 ) % 3 ) {
            case 0:
                var aws0 = new ReplayAWS0() { ts = aws.ts, dt = aws.dt, id=aws.id };
                Singleton<AmazonCloud>.instance.saveAsync( aws0 );
                break;
            case 1:
                var aws1 = new ReplayAWS1() { ts = aws.ts, dt = aws.dt, id = aws.id };
                Singleton<AmazonCloud>.instance.saveAsync( aws1 );
                break;
            case 2:
                var aws2 = new ReplayAWS2() { ts = aws.ts, dt = aws.dt, id = aws.id };
                Singleton<AmazonCloud>.instance.saveAsync( aws2 );
                break;
        }
    }
    public static void loadReplay(uint ts, uint id, Action<ReplayAWS> cb) {
        // This must match the formula in saveReplay, or the record is looked up in a different
        // table from the one it was saved to.
        switch ( ts / ( 60 * 60 * 24 * 14 ) % 3 ) {
            case 0:
                Singleton<AmazonCloud>.instance.loadAsync<ReplayAWS0, uint, uint>( ts, id, ( res, _id, _ts ) => {
                    // When the result is not valid the callback is never invoked, so a caller gets
                    // no signal of a miss.
                    if(res.isValid())
                        cb(res.Result);
                } );
                break;
            case 1:
                Singleton<AmazonCloud>.instance.loadAsync<ReplayAWS1, uint, uint>( ts, id, ( res, _id, _ts ) => {
                    if (res.isValid())
                        cb(res.Result);
                } );
                break;
            case 2:
                Singleton<AmazonCloud>.instance.loadAsync<ReplayAWS2, uint, uint>( ts, id, ( res, _id, _ts ) => {
                    if (res.isValid())
                        cb(res.Result);
                } );
                break;
        }        
    }

    [DynamoDBHashKey]      // Hash key.
    public uint ts;

    [DynamoDBRangeKey]      // Range key.
    public uint id;

    [DynamoDBProperty]
    public MemoryStream dt;

    [DynamoDBIgnore]
    public MemoryStream data {
        get {
            // Rewinds first because the setter leaves dt positioned at its end.
            dt.Seek( 0, SeekOrigin.Begin );
            BinaryReader br = new BinaryReader( dt );
            uint size = br.ReadUInt32();
            var buff = GZipStream.UncompressBuffer( br.ReadBytes( (int)size ) );
            return new MemoryStream( buff );
        }
        set {
            // Layout is a uint byte count followed by the gzip-compressed bytes of the whole value
            // stream, which the getter reads back in the same order.
            dt = new MemoryStream();
            BinaryWriter bw = new BinaryWriter( dt );
            var buff = GZipStream.CompressBuffer( value.ToArray() );
            bw.Write( (uint)buff.Length );
            bw.Write( buff.ToArray() );

        }
    }


    public void PreSave() {
    }

    public void PostLoad() {
    }
    public virtual object Clone() { return null; }





}
