using System;

namespace MidaLia.data
{
    /// <summary>
    /// Holds no members. The block below only lists HTTP status codes with their reason phrases,
    /// for reference when choosing codes for AjaxJSON.
    /// </summary>
    class StatusCode
    {
        public StatusCode()
        {

            #region 常用错误说明
            /*

            100 Continue
            101 Switching Protocols
            102 Processing
            103 Checkpoint

            b> Authorized service was successful
            200 OK
            201 Created
            202 Accepted
            203 Non-Authoritative Information
            204 No Content
            205 Reset Content
            206 Partial Content
            207 Multi-Status
            208 Already Reported
            226 IM Used

            Redirection messages
            300 Multiple Choices
            301 Moved Permanently
            302 Found
            303 See Other
            304 Not Modified
            305 Use Proxy
            306 Switch Proxy
            307 Temporary Redirect
            308 Resume Incomplete

            Client error
            400 Bad Request
            401 Unauthorized
            402 Payment Required
            403 Forbidden
            404 Not Found
            405 Method Not Allowed
            406 Not Acceptable
            407 Proxy Authentication Required
            408 Request Timeout
            409 Conflict
            410 Gone
            411 Length Required
            412 Precondition Failed
            413 Request Entity Too Large
            414 Request-URI Too Long
            415 Unsupported Media Type
            416 Requested Range Not Satisfiable
            417 Expectation Failed
            418 I'm a teapot
            419 Authentication Timeout
            420 Method Failure

            Server error
            500 Internal Server Error
            501 Not Implemented
            502 Bad Gateway
            503 Service Unavailable
            504 Gateway Timeout
            505 HTTP Version Not Supported
            506 Variant Also Negotiates
            507 Insufficient Storage
            508 Loop Detected
            509 Bandwidth Limit Exceeded
            510 Not Extended
            511 Network Authentication Required

            */
            #endregion

        }
    }
}
