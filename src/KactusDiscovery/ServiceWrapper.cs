using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    #region ServiceWrapper
    /// <summary>
    /// Abre un canal net.tcp hacia el servicio del appserver.
    /// </summary>
    /// <typeparam name="T">Contrato del servicio</typeparam>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Canal creado hacia net.tcp://servidor/servicio.
        /// </summary>
        public T Channel { get; private set; }

        /// <param name="servidor">Servidor del appserver (host:puerto)</param>
        /// <param name="servicio">Nombre del servicio</param>
        public ServiceWrapper(string servidor, string servicio)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            KnownTypesOperationBehavior.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }
    #endregion ServiceWrapper

    #region KnownTypesOperationBehavior
    /// <summary>
    /// Mono's formatter asks for a serializer with an empty list of known types, so the
    /// [ServiceKnownType] of an operation is lost. This behaviour hands on the operation's own
    /// KnownTypes instead.
    /// </summary>
    public class KnownTypesOperationBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        /// <param name="operation">Operation whose KnownTypes the serializer receives</param>
        public KnownTypesOperationBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        /// <summary>
        /// Builds the serializer with the operation's declared KnownTypes in place of the list given.
        /// </summary>
        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operation.KnownTypes);
        }

        /// <summary>
        /// Sets this behaviour in place of the default one on every operation of the contract.
        /// </summary>
        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesOperationBehavior(operation));
            }
        }
    }
    #endregion KnownTypesOperationBehavior
}
