/*
 * Defines string error codes, plus interfaces for receiving request outcomes and handling server
 * messages.
 */
using System;
using Newtonsoft.Json;

namespace SyreTor
{
  /// <summary>
  /// Each code's value equals its constant name, so codes travel and compare as plain text.
  /// </summary>
  public static class Errors
  {
    public const String ENOTOPENED = "ENOTOPENED";
    public const String ENOCONNECTION = "ENOCONNECTION";
    public const String ETIMEOUT = "ETIMEOUT";
    public const String EEXCEPTION = "EEXCEPTION";
    public const String EPROTOCOLERROR = "EPROTOCOLERROR";
    public const String EPROTOCOLEXCEPTION = "EPROTOCOLEXCEPTION";
    public const String EFAILED = "EFAILED";
  }
  /// <summary>
  /// Failed receives only the request, while Handle receives the request with its reply.
  /// </summary>
  public interface IReplyListener
  {
    void Failed(Protocol.Request request);
    void Handle(Protocol.Request request, Protocol.Reply reply);
  }
}

namespace SyreTor.Protocol
{
  public interface IProtocolHandler
  {
    void SetConnection(Connection connection);
    Boolean HandleServerMessage(ClientMessage request, ServerMessage response);
  }
}
