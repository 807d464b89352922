/*
 * Holds pull parameters with the same three fields and JSON keys as the poll parameters.
 */
using System;
using Newtonsoft.Json;

namespace SyreTor.Protocol.Protocol02
{
  public class P2PullParam
  {
    [JsonProperty("db-revision")]
    public Int32 DBRevision {get;set;}
    [JsonProperty("db-revision-hash")]
    public String DBRevisionHash{get;set;}
    [JsonProperty("bucket")]
    public String BucketName{get;set;}
  }
}
