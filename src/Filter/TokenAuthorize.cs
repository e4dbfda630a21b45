using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Sugar.Enties;
using Utils.Jwt;

namespace PMS.NetCore.Filter
{
    /// <summary>
    /// Lets [AllowAnonymous] actions through; any other request must carry a valid token from
    /// the sign-in in the header "Authorization: Bearer {token}", or it is refused before the action runs.
    /// </summary>
    public class TokenAuthorize : IAuthorizationFilter
    {
        private readonly ITokenHelper tokenHelper;

        public TokenAuthorize(ITokenHelper tokenHelper)
        {
            this.tokenHelper = tokenHelper;
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            if (context.ActionDescriptor.EndpointMetadata.OfType<IAllowAnonymous>().Any())
            {
                return;
            }
            string header = context.HttpContext.Request.Headers.Authorization;
            string token = header != null && header.StartsWith("Bearer ") ? header.Substring("Bearer ".Length) : null;
            if (!tokenHelper.ValidateToken(token))
            {
                context.Result = new JsonResult(new ApiResponse { Code = 401, IsSuccess = false, ErrMsg = "令牌无效，请重新登录" }) { StatusCode = 401 };
            }
        }
    }
}
