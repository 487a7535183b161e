/*
 * Gives derived proxies a TService found through an IServiceLocator on first use and kept for
 * later calls.
 */
using System;

namespace Dralevio.Common.Components
{
    // ----------------------------------------------------------------------
    public class ServiceProxyBase<TService>
        where TService : class
    {
        // ------------------------------------------------------------------
        private readonly IServiceLocator svLocator;
        private          TService        inner;

        // ------------------------------------------------------------------
        public ServiceProxyBase(IServiceLocator svLocator)
        {
            // Rejecting a null locator here means the lazy lookup in Inner never has to check for
            // it.
            if ( svLocator == null )
            {
                throw new ArgumentNullException("svLocator");
            }

            this.svLocator = svLocator;
        }

        // ------------------------------------------------------------------
        protected TService Inner
        {
            get
            {
                if ( inner == null )
                {
                    // The result is cached in inner, so later reads reuse it; while inner stays
                    // null, each read repeats the lookup.
                    inner = svLocator.FindThrow<TService>();
                }
                return inner;
            }
        }
    }
}
