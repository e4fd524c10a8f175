using System;
using System.ServiceModel;
using KNmAacumBD.ServiceReference;

namespace KNmAacumBD.ServiceReference
{
    //Declara el Interfaz de los métodos que se van a exponer como un servicio WCF
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://valrevia", SessionMode = SessionMode.Required, ConfigurationName = "ServiceReference.IKNmAacumWCF")]
    public interface IKNmAacumWCF
    {
        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/AS_ApplyUpdates", ReplyAction = "http://valrevia/IKNmAacumWCF/AS_ApplyUpdatesResponse"), ServiceKnownType(typeof(object[]))]
        Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData);

        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/AS_GetRecords", ReplyAction = "http://valrevia/IKNmAacumWCF/AS_GetRecordsResponse"), ServiceKnownType(typeof(object[]))]
        Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
                        ref Object[] Params, ref Object OwnerData);

        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/AS_DataRequest", ReplyAction = "http://valrevia/IKNmAacumWCF/AS_DataRequestResponse"), ServiceKnownType(typeof(object[]))]
        Object AS_DataRequest(string ProviderName, Object[] Data);

        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/AS_GetProviderNames", ReplyAction = "http://valrevia/IKNmAacumWCF/AS_GetProviderNamesResponse")]
        Object AS_GetProviderNames();

        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/AS_GetParams", ReplyAction = "http://valrevia/IKNmAacumWCF/AS_GetParamsResponse"), ServiceKnownType(typeof(object[]))]
        Object AS_GetParams(string ProviderName, ref Object OwnerData);

        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/AS_RowRequest", ReplyAction = "http://valrevia/IKNmAacumWCF/AS_RowRequestResponse"), ServiceKnownType(typeof(object[]))]
        Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData);

        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/AS_Execute", ReplyAction = "http://valrevia/IKNmAacumWCF/AS_ExecuteResponse"), ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData);

        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/ProgramLogin", ReplyAction = "http://valrevia/IKNmAacumWCF/ProgramLoginResponse"), ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        #region Cls_____________________________________
        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/Generic", ReplyAction = "http://valrevia/IKNmAacumWCF/GenericResponse"), ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/BuscarFechaServidor", ReplyAction = "http://valrevia/IKNmAacumWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/ActualizarSalidas", ReplyAction = "http://valrevia/IKNmAacumWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/BuscarPathProgramaArreglo", ReplyAction = "http://valrevia/IKNmAacumWCF/BuscarPathProgramaArregloResponse"), ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams
                                        , string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/GenerarRMT", ReplyAction = "http://valrevia/IKNmAacumWCF/GenerarRMTResponse"), ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        #endregion
        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/AsignaEmpresa", ReplyAction = "http://valrevia/IKNmAacumWCF/AsignaEmpresaResponse"), ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://valrevia/IKNmAacumWCF/EjecutarSQL", ReplyAction = "http://valrevia/IKNmAacumWCF/EjecutarSQLResponse"), ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
