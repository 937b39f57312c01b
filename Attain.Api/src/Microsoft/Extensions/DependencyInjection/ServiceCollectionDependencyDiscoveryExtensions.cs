/*
 * Registers the exports of the Attain assemblies already loaded into the AppDomain into the
 * builder's service collection, and logs the count and elapsed time. Each assembly configures
 * itself through its first IModule type or, failing that, has each exported type's Export
 * attributes turned into registrations. Plain exports get a concrete registration, a forwarding
 * contract, a Lazy and an optional LazyWithMeta registration. Service exports get a keyed
 * "intercepted" raw instance plus unkeyed registrations that return a ServiceInterceptor wrapper.
 */
using Asp.Versioning;
using Attain.Contract.Configuration;
using Attain.Core.Contract.Configuration;
using Attain.Storage;
using Hangfire;
using Microsoft.AspNetCore.Authentication.WsFederation;
using Microsoft.AspNetCore.Builder;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Asp.Versioning.Conventions;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Module.AI;
using Attain.Module.Communication;
using Attain.Module.Messaging;
using Attain.Module.Scim;
using Attain.Module.Sources;
using Attain.Storage.Contract;
using Attain.Storage.Logging;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Protocols.WsFederation;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using StackExchange.Redis;
using System.Data.Common;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Reflection.PortableExecutable;
using System.Runtime;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Channels;

namespace Microsoft.Extensions.DependencyInjection;

public static class ServiceCollectionDependencyDiscoveryExtensions
{
    public static WebApplicationBuilder AutoDiscoverDependencies(this WebApplicationBuilder builder)
    {
        var sw = new Stopwatch();
        sw.Start();
        string path = Path.GetDirectoryName(typeof(ServiceCollectionDependencyDiscoveryExtensions).Assembly.Location) ?? "";
        string[] files = Directory.GetFiles(path, "Attain.*.dll");
        WriteConsole.Info("the path for automatic discovery is '" + path + "'.");
        Type? type = typeof(IAttainStorageMapping);
        foreach (string file in files) Assembly.LoadFrom(file);
        var all = AppDomain.CurrentDomain.GetAssemblies();
        List<int> counts = [];
        List<string> names = [];
        List<Assembly> attain = all.Where(a => a.FullName.StartsWith("Attain.")).ToList();
        List<Assembly> configure = all.Where(a => a.ManifestModule.Name.Like("Attain.*.dll")).ToList();
        foreach (Assembly ass in all.Where(a => a.ManifestModule.Name.Like("Attain.*.dll")))
        {
            int count = 0;
            WriteConsole.Info($"Dependency discovery for assembly '{ass.FullName}'...");
            Type[] types = ass.GetExportedTypes();
            Type? conf = types.FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(IModule).IsAssignableFrom(t));
            // Only the first IModule type is tried; if its TryConfigure succeeds the module's
            // count is used and attribute scanning is skipped for the whole assembly, otherwise
            // every exported type is scanned.
            if (conf != null && conf.TryConfigure(builder.Services, out int configured))
            {
                count += configured;
            }
            else
            {
                // Each Export attribute counts as one dependency, so a class carrying two exports
                // adds 2 even if they share a contract.
                count += types.Sum(t =>
                {
                    // inherit is false, so exports declared on a base class are not applied to
                    // derived types.
                    var list = t.GetCustomAttributes(typeof(ExportAttribute), false).ToList();
                    foreach (var export in list)
                    {
                        WriteConsole.Info("Automatic registration of exports for '" + t.FullName + "':");
                        ExportAttribute ea = (ExportAttribute)export;
                        Type ct = ea.ContractType ?? t;
                        ServiceExportAttribute? se = export as ServiceExportAttribute;
                        if (se != null)
                        {
                            ProcessExportedServiceType(t, builder, se);
                        }
                        else
                        {
                            ProcessExportedType(t, builder, ea);
                        }
                        names.Add($"{ct} | {t}");
                    }
                    return list.Count;
                });
            }
            counts.Add(count);
        }
        sw.Stop();
        // counts has one entry per scanned assembly, including those that added 0, so the assembly
        // total counts matches, not contributors.
        WriteConsole.Time($"automatic discovery time {sw.Elapsed} resulted in {counts.Sum()} dependencies detected in {counts.Count} assemblies.");
        return builder;
    }

    /// <summary>
    /// Incremented by each Lazy and LazyWithMeta factory call below, shared by all registrations.
    /// </summary>
    static int n = 0;

    /// <summary>
    /// Closes ServiceProviderFuncFactory.Create over a run-time type, giving a Func&lt;t&gt;, as
    /// object, that resolves t from ip.
    /// </summary>
    private static object CreateInstanceFactory(IServiceProvider ip, Type t)
    {
        var factoryType = typeof(ServiceProviderFuncFactory);
        var createMethod = factoryType.GetMethod("Create", BindingFlags.Static | BindingFlags.Public);
        var genericCreate = createMethod.MakeGenericMethod(t);
        var result = genericCreate.Invoke(null, new object[] { ip });
        return result;
    }

    /// <summary>A Func of <paramref name="resultType"/> that resolves <paramref name="t"/> when it is called.</summary>
    private static object CreateInstanceFactory(IServiceProvider ip, Type t, Type resultType)
    {
        var createMethod = typeof(ServiceProviderFuncFactory).GetMethod("CreateAs", BindingFlags.Static | BindingFlags.Public);
        return createMethod.MakeGenericMethod(resultType).Invoke(null, new object[] { ip, t });
    }

    private static class ServiceProviderFuncFactory
    {
        public static Func<T> CreateAs<T>(IServiceProvider ip, Type t) => () => (T)ip.GetService(t);

        public static Func<T> Create<T>(IServiceProvider ip)
        {
            // Resolution is deferred until the Func is called and uses the provider passed to the
            // Lazy factory, so a scoped Lazy resolves from its own scope.
            return () => ip.GetRequiredService<T>();
        }
    }

    /// <summary>
    /// Registers one plain export; every descriptor it adds uses the same lifetime.
    /// </summary>
    static void ProcessExportedType(Type t, WebApplicationBuilder builder, ExportAttribute export)
    {
        Type contractType = export.ContractType ?? t;
        // Synchronized maps to Transient, Blended to Scoped and anything else to Singleton; for
        // example, Blended gives one instance per scope.
        ServiceLifetime lifetime = export.Scope == DependencyScope.Synchronized
            ? ServiceLifetime.Transient
            : export.Scope == DependencyScope.Blended
            ? ServiceLifetime.Scoped
            : ServiceLifetime.Singleton;
        // storage mappings are always singletons
        if (contractType == typeof(IAttainStorageMapping))
        {
            lifetime = ServiceLifetime.Singleton;
        }
        WriteConsole.Info($"\tLifetime: {lifetime}");
        WriteConsole.Info($"\tContract: {contractType}{(export.ContractType == null ? " [implicit]" : "")}");

        // Adds the concrete registration only once per lifetime, so several exports on one class
        // with the same scope share it.
        if (!builder.Services.Any(d => d.ServiceType == t && d.Lifetime == lifetime))
        {
            builder.Services.Add(new ServiceDescriptor(t, t, lifetime));
        }
        if (contractType != t)
        {
            // The contract resolves through the concrete registration, so with Singleton or Scoped
            // lifetimes the contract and t yield the same instance; AttainServiceDescriptor keeps
            // t recorded despite the factory.
            AttainServiceDescriptor descriptor = new(contractType, t, (sp) => sp.GetRequiredService(t), lifetime);
            builder.Services.Add(descriptor);
        }

        Type lazyContractType = typeof(Lazy<>).MakeGenericType(contractType);

        // Func<T> is covariant, so the Func of t built below fits Lazy<contract>'s Func
        // constructor when t is a reference type implementing the contract.
        builder.Services.Add(new ServiceDescriptor(lazyContractType, (ip) =>
        {
            n++;
            object func = CreateInstanceFactory(ip, t);
            object result = Activator.CreateInstance(lazyContractType, func) ?? throw new NullReferenceException();
            return result;
        }, lifetime));

        Type type = export.GetType();
        Type? lazyWithMetaType = null;
        if ((lazyWithMetaType = type.GetExportMetadataType()) is not null)
        {
            Type lazyWithMetaContractType = typeof(LazyWithMeta<,>).MakeGenericType(contractType, lazyWithMetaType);

            builder.Services.Add(new ServiceDescriptor(lazyWithMetaContractType, (ip) =>
            {
                n++;
                object func = CreateInstanceFactory(ip, t);
                // Metadata is read by reflection from the attribute instance at each resolution; a
                // missing property throws then, not at registration.
                PropertyInfo pi = type.GetProperty("Metadata") ?? throw new NullReferenceException();
                object metadata = pi.GetValue(export);
                object v = Activator.CreateInstance(lazyWithMetaContractType, contractType, func, metadata) ?? throw new NullReferenceException();
                return v;
            }, lifetime));
        }
    }

    /// <summary>
    /// All registrations share one lifetime, so the keyed raw instance and the wrapper around it
    /// live equally long.
    /// </summary>
    static void ProcessExportedServiceType(Type t, WebApplicationBuilder builder, ServiceExportAttribute export)
    {
        Type contractType = export.ContractType ?? t;
        Type abstractType = export.InterfacedType ?? contractType;
        ServiceLifetime lifetime = export.Scope == DependencyScope.Synchronized
            ? ServiceLifetime.Transient
            : export.Scope == DependencyScope.Blended
            ? ServiceLifetime.Scoped
            : ServiceLifetime.Singleton;
        WriteConsole.Info($"\tLifetime: {lifetime}");
        WriteConsole.Info($"\tContract: {contractType}{(export.ContractType == null ? " [implicit]" : "")}");
        WriteConsole.Info($"\tAbstract: {export.InterfacedType}");

        // the interface will resolve to this type, but not return the interceptor

        builder.Services.Add(new ServiceDescriptor(contractType, "intercepted", t, lifetime));

        // the interface resolves through the interceptor, using the keyed "intercepted" service

        builder.Services.Add(new ServiceDescriptor(contractType, (ip) => Intercept(ip, t, contractType), lifetime));

        // also register the type itself, but as keyed service resolve through interceptor
        
        if (contractType != t && !builder.Services.Any(d => d.ServiceType == t && d.IsKeyedService && d.ServiceKey is string s && s == "intercepted" && d.Lifetime == lifetime))
        {
            // Intercept always looks up the keyed t; when the contract is t itself the keyed
            // registration above already covers it, otherwise this one supplies it.
            builder.Services.Add(new ServiceDescriptor(t, "intercepted", t, lifetime));
            // If a class has several service exports with one lifetime, only the first adds these,
            // so resolving t wraps it for that first contract.
            builder.Services.Add(new ServiceDescriptor(t, (ip) =>Intercept(ip, t, contractType), lifetime));
        }

        Type lazyContractType = typeof(Lazy<>).MakeGenericType(contractType);

        builder.Services.Add(new ServiceDescriptor(lazyContractType, (ip) =>
        {
            n++;
            // GetService(t) yields the wrapped instance, from the t registration above or, when
            // the contract is t, from the contract one, and resolves it on first access of Value.
            object result = Activator.CreateInstance(lazyContractType, CreateInstanceFactory(ip, t, contractType)) ?? throw new NullReferenceException();
            return result;
        }, lifetime));

        Type lazyInterfacedType = typeof(LazyWithMeta<>).MakeGenericType(abstractType);

        builder.Services.Add(new ServiceDescriptor(lazyInterfacedType, (ip) =>
        {
            n++;
            LambdaExpression f1 = CreateServiceFactory(t);
            // as the Lazy above, resolved on first access of Value
            object v = Activator.CreateInstance(lazyInterfacedType, contractType, CreateInstanceFactory(ip, t, abstractType)) ?? throw new NullReferenceException();
            return v;
        }, lifetime));
    }

    /// <summary>
    /// Builds the expression serviceProvider =&gt; serviceProvider.GetService(serviceType) and
    /// returns it uncompiled; its delegate type is Func&lt;IServiceProvider, object&gt;, so callers
    /// must Compile it and cast the result themselves.
    /// </summary>
    public static LambdaExpression CreateServiceFactory(Type serviceType)
    {
        ArgumentNullException.ThrowIfNull(serviceType, nameof(serviceType));

        var serviceProviderParameter = Expression.Parameter(typeof(IServiceProvider), "serviceProvider");
        var getServiceCall = Expression.Call(serviceProviderParameter, ServiceProviderGetMethod, Expression.Constant(serviceType));

        var lambda = Expression.Lambda(getServiceCall, serviceProviderParameter);
        Delegate compiled = lambda.Compile();
        return lambda;
    }

    private static MethodInfo ServiceProviderGetMethod = typeof(IServiceProvider).GetMethod("GetService");

    internal static object Intercept(IServiceProvider ip, Type t, Type contractType)
    {
        // The keyed lookup throws if t has no "intercepted" registration, so Intercept works only
        // for types registered by ProcessExportedServiceType.
        object instance = ip.GetRequiredKeyedService(t, "intercepted");
        object result = ServiceInterceptor.Intercept(contractType, instance);
        return result;
    }
}
