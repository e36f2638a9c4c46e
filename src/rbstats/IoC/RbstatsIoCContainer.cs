/*
 * Holds one shared Unity container that maps IRbStatsCommandFacade to RbStatsCommandFacade; code
 * reaches it through Instance.Resolve, which passes any resolver overrides on.
 */
using ElteNo.rbstats.Services;
using System;
using Unity;

namespace ElteNo.rbstats.IoC
{
    internal class RbstatsIoCContainer
    {
        public static readonly RbstatsIoCContainer Instance = new Lazy<RbstatsIoCContainer>(() => new RbstatsIoCContainer()).Value;

        private RbstatsIoCContainer()
        {
            container = new UnityContainer();
            SetupContainer();
        }

        private readonly IUnityContainer container;
        public T Resolve<T>(params Unity.Resolution.ResolverOverride[] resolverOverrides) => container.Resolve<T>(resolverOverrides);

        private void SetupContainer()
        {
            // No lifetime manager is given, so each Resolve builds a new facade.
            container.RegisterType<IRbStatsCommandFacade, RbStatsCommandFacade>();
        }
    }
}
