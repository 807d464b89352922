/*
 * Push reply with no fields beyond BaseResponse's Error and Success.
 */
namespace GaldeTix.Web.Classes
{
    class PushMessageResponse : BaseResponse
    {
    }
}
