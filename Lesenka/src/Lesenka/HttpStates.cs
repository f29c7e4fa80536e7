/*
 * Steps of parsing an HTTP request, and the status codes sent back.
 */
namespace Lesenka {
  internal enum RState {
    METHOD,
    URL,
    URLPARM,
    URLVALUE,
    VERSION,
    HEADERKEY,
    HEADERVALUE,
    BODY,
    OK
  }
  internal enum RespState {
    OK = 200,
    BAD_REQUEST = 400,
    NOT_FOUND = 404
  }
}
