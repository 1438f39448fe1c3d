using System;

namespace Viversa.BizObjects
{
    public static class BOMandator
    {
        /// <summary>The Id of the named mandator, Guid.Empty where there is none.</summary>
        public static Guid MandantId(string name)
        {
            Mandator mandator = Mandator.Load(name);
            return mandator == null ? Guid.Empty : mandator.Id;
        }
    }
}
