/*
 * Extension methods that call IServiceProvider.GetService and cast the result to T. GetService
 * passes on whatever the provider returns. GetRequiredService turns a null result into an
 * InvalidOperationException that names the requested type.
 */
using System;

namespace LabelCreator.LabelCreatorServices
{
    /// <summary>
    /// Typed service look-up on any IServiceProvider.
    /// </summary>
    public static class LabelCreatorServices
    {
        public static T GetService<T>(this IServiceProvider serviceProvider)
        {
            return (T)serviceProvider.GetService(typeof(T));
        }

        public static T GetRequiredService<T>(this IServiceProvider serviceProvider)
        {
            object service = serviceProvider.GetService(typeof(T));
            if (service == null)
            {
                throw new InvalidOperationException($"No service for type {typeof(T).FullName} has been registered.");
            }

            return (T)service;
        }
    }
}
