using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KSoLanvimexBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(SessionMode = SessionMode.Required,
    ConfigurationName = "ServiceReference.IKSoLanvimexWCF",
    Namespace = "http://kactus"
    )]
    public interface IAppServerService
    {
        #region Metodos del AppServer

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKSoLanvimexWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/AS_GetRecords", ReplyAction = "http://kactus/IKSoLanvimexWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object[] Params, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/AS_DataRequest", ReplyAction = "http://kactus/IKSoLanvimexWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        Object AS_DataRequest(string ProviderName, System.Object[] Data);

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKSoLanvimexWCF/AS_GetProviderNamesResponse")]
        Object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/AS_GetParams", ReplyAction = "http://kactus/IKSoLanvimexWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        Object AS_GetParams(string ProviderName, ref System.Object OwnerData);

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/AS_RowRequest", ReplyAction = "http://kactus/IKSoLanvimexWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref System.Object OwnerData);

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/AS_Execute", ReplyAction = "http://kactus/IKSoLanvimexWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData);

        #endregion

        #region Nuevos Metodos Genericos

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/ProgramLogin", ReplyAction = "http://kactus/IKSoLanvimexWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/Generic", ReplyAction = "http://kactus/IKSoLanvimexWCF/GenericResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKSoLanvimexWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKSoLanvimexWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(String pStCodProg);

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKSoLanvimexWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        void BuscarPathProgramaArreglo(Object[] pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/GenerarRMT", ReplyAction = "http://kactus/IKSoLanvimexWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        int GenerarRMT(Object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKSoLanvimexWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        void AsignaEmpresa(Object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKSoLanvimexWCF/EjecutarSQL", ReplyAction = "http://kactus/IKSoLanvimexWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(System.Object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        #endregion
    }
}
