using System;
using System.ServiceModel;

namespace KNmPdfnaBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmPdfnaWCF", SessionMode = SessionMode.Required)]
    public interface IKNmPdfnaWCF
    {


        #region Appserver
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmPdfnaWCF/AS_ApplyUpdatesResponse")]
        object AS_ApplyUpdates(string ProviderName, object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref object OwnerData);
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmPdfnaWCF/AS_GetRecordsResponse")]
        object AS_GetRecords(string ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, string CommandText, ref object[] Params, ref object OwnerData);
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmPdfnaWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmPdfnaWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmPdfnaWCF/AS_GetParamsResponse")]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmPdfnaWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, Int32 RequestType, ref object OwnerData);
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/AS_Execute", ReplyAction = "http://kactus/IKNmPdfnaWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        #endregion Appserver


        #region metodos programa  Clase UtilNTO
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmPdfnaWCF/ProgramLoginResponse")]
        Int32 ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/Generic", ReplyAction = "http://kactus/IKNmPdfnaWCF/GenericResponse")]
        Int32 Generic(object[] pDataIN, out object[] pDataOUT);
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmPdfnaWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmPdfnaWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmPdfnaWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmPdfnaWCF/GenerarRMTResponse")]
        Int32 GenerarRMT(object[] pDataIN);
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmPdfnaWCF/AsignaEmpresaResponse")]
        void AsignaEmpresa(object[] pDataIN);
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmPdfnaWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmPdfnaWCF/EjecutarSQLResponse")]
        Int32 EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        #endregion Metodos programa


    }
}
