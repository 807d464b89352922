/*
 * Holds poll parameters serialized with Newtonsoft.Json: a database revision number, its hash and
 * a bucket name, under hyphenated keys.
 */
using System;
using Newtonsoft.Json;

namespace SyreTor.Protocol.Protocol02
{
  public class P2PollParam
  {
    [JsonProperty("db-revision")]
    public Int32 DBRevision {get;set;}
    [JsonProperty("db-revision-hash")]
    public String DBRevisionHash{get;set;}
    [JsonProperty("bucket")]
    public String BucketName{get;set;}
  }
}
