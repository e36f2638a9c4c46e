using ElteNo.rbstats.Services;
using System;
using Unity;

namespace ElteNo.rbstats.IoC
{
    internal class RbstatsIoСContainer
    {
        public static readonly RbstatsIoСContainer Instance = new Lazy<RbstatsIoСContainer>(() => new RbstatsIoСContainer()).Value;

        private RbstatsIoСContainer()
        {
            container = new UnityContainer();
            SetupContainer();
        }

        private readonly IUnityContainer container;
        public T Resolve<T>(params Unity.Resolution.ResolverOverride[] resolverOverrides) => container.Resolve<T>(resolverOverrides);

        private void SetupContainer()
        {
            container.RegisterType<IRbStatsCommandFacade, RbStatsCommandFacade>();
        }
    }
}
