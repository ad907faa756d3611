/*
 * Returns 404 for every action of a controller class carrying this attribute while QuickSet
 * support is switched off in application configuration; the check runs before model binding and
 * the action.
 */
using GG.Services.ApplicationConfiguration;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace GG.API.Filters
{
    [AttributeUsage(AttributeTargets.Class)]
    public class QuickSetResourceFilterAttribute : Attribute, IResourceFilter
    {
        public void OnResourceExecuting(ResourceExecutingContext context)
        {
            var configService = context.HttpContext.RequestServices.GetRequiredService<IApplicationConfigurationService>();
            if (!configService.EnableQuickSetSupport)
            {
                // Setting a result here short-circuits the pipeline, so the action never runs.
                context.Result = new NotFoundResult();
            }
        }

        public void OnResourceExecuted(ResourceExecutedContext context)
        {
            // Do nothing
        }
    }
}
