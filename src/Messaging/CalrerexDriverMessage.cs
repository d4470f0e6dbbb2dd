/*
 * Turns driver JSON text into message objects and builds the JSON sent back. ReqMessage parses an
 * incoming request and ResMessage parses a response. Both fill the protected fields of
 * CalrerexDriverMessage, and message_type decides which further keys each constructor reads; a
 * missing required key fails inside the constructor. PostMessage and its three subclasses are
 * built from a parsed ReqMessage. They copy its equipment, workflow, experiment and method values
 * and point back to it through method_message_id. Expiry is a long that defaults to
 * DateTime.MaxValue.Ticks whenever no value is supplied.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace RalvaVio.Automation.Library.HxDriverLib.Messaging
{
    /// <summary>
    /// Holds the fields shared by requests and responses. Only the subclass constructors set them,
    /// and they are exposed read-only.
    /// </summary>
    public class CalrerexDriverMessage : IMessage
    {
        
        protected string m_strGUID;
        /// <summary>
        /// Endpoint number read from the "endpoint" key; ResMessage leaves it at 0 when the key is
        /// absent.
        /// </summary>
        protected int m_strEndpoint = 0;
        /// <summary>
        /// The whole parsed request. Only ReqMessage sets it and exposes it, as OriginJSON, so it
        /// stays null in a ResMessage.
        /// </summary>
        protected JObject m_jsonOriginMessage;

        protected string m_strMessageID;
        /// <summary>
        /// One of the MESSAGE_TYPE_ values; the constructors branch on it to choose which keys to
        /// read.
        /// </summary>
        protected int m_iMessageType;

        protected string m_strMethod;

        protected string m_strEquipmentID;

        protected string m_strWorkflowID;
        protected string m_strExperimentID;

        /// <summary>
        /// Request parameters. ReqMessage sets them only for task and query messages and leaves
        /// them null otherwise; ResMessage never sets them.
        /// </summary>
        protected JObject m_jsonParameters;

        /// <summary>
        /// Troubleshoot code; it stays 0 unless the message type or the method status calls for
        /// reading it.
        /// </summary>
        protected int m_iTroubleshoot;

        /// <summary>
        /// Kept as the string form of the "timestamp" token, not parsed into a DateTime.
        /// </summary>
        protected string m_strTimestamp;

        public String GUID
        {
            get
            {
                return m_strGUID;
            }
        }
        public Int32 LocalEndpoint
        {
            get
            {
                return m_strEndpoint;
            }
        }

        public string MessageID
        {
            get
            {
                return m_strMessageID;
            }
        }
        public int MessageType
        {
            get
            {
                return m_iMessageType;
            }
        }

        public string Method
        {
            get
            {
                return m_strMethod;
            }
        }

        public string EquipmentID
        {
            get
            {
                return m_strEquipmentID;
            }
        }

        public string WorkflowID
        {
            get
            {
                return m_strWorkflowID;
            }
        }
        public string ExperimentID
        {
            get
            {
                return m_strExperimentID;
            }
        }

        public string Timestamp
        {
            get
            {
                return m_strTimestamp;
            }
        }



        /// <summary>
        /// Codes carried in message_type. Heartbeat messages omit the workflow, experiment and
        /// method keys, task and query requests carry parameters, and only finish responses carry
        /// method results.
        /// </summary>
        public static int MESSAGE_TYPE_HEARTBEAT { get; } = 0;
        public static int MESSAGE_TYPE_TASK { get; } = 1;
        public static int MESSAGE_TYPE_QUERY { get; } = 2;
        public static int MESSAGE_TYPE_TROUBLESHOOT { get; } = 3;
        public static int MESSAGE_TYPE_ACK { get; } = 4;
        public static int MESSAGE_TYPE_FINISH { get; } = 5;


        /// <summary>
        /// Codes carried in method_status. ResMessage uses -1 for every non-finish message and
        /// reads the error fields whenever a finish status is anything other than COMPLETED (2).
        /// </summary>
        public static int METHOD_STATUS_NULL { get; } = -1;
        public static int METHOD_STATUS_SCHEDULED { get; } = 0;
        public static int METHOD_STATUS_INPROGRES { get; } = 1;
        public static int METHOD_STATUS_COMPLETED { get; } = 2;
        public static int METHOD_STATUS_FAILED { get; } = 3;
        public static int METHOD_STATUS_CANCELED { get; } = 4;
    }

    /// <summary>
    /// Parsed form of an incoming request; every value is read once in the constructor and exposed
    /// read-only.
    /// </summary>
    public class ReqMessage : CalrerexDriverMessage
    {
        protected string m_strDescription;
        protected int m_iEstimateTime;
        protected int m_iTimeout;

        /// <summary>
        /// Read from the "expired" key, whereas ResMessage reads "expired_time".
        /// </summary>
        protected long m_lExpiredTime;

        public JObject OriginJSON
        {
            get
            {
                return m_jsonOriginMessage;
            }
        }
        public JObject Parameters
        {
            get
            {
                return m_jsonParameters;
            }
        }
        public int Troubleshoot
        {
            get
            {
                return m_iTroubleshoot;
            }
        }

        public string Description
        {
            get
            {
                return m_strDescription;
            }
        }
        public int EstimateTime
        {
            get
            {
                return m_iEstimateTime;
            }
        }
        public int Timeout
        {
            get
            {
                return m_iTimeout;
            }
        }
        public long ExpiredTime
        {
            get
            {
                return m_lExpiredTime;
            }
        }

        /// <summary>
        /// A heartbeat reads only guid, endpoint, message_id, message_type, equipment_id, expired
        /// and timestamp.
        /// </summary>
        public ReqMessage(string message)
        {
            // The cast throws InvalidCastException when the text is not a JSON object. A missing
            // key read with the indexer gives null, so calling ToString on it throws
            // NullReferenceException.
            JObject jsonMsgObject = (JObject)JsonConvert.DeserializeObject(message);

            m_jsonOriginMessage = jsonMsgObject;

            // guid, message_id and equipment_id are required for every request type.
            m_strGUID = jsonMsgObject["guid"].ToString();
            m_strEndpoint = jsonMsgObject.Value<int>("endpoint");
            m_strMessageID = jsonMsgObject["message_id"].ToString();
            m_iMessageType = jsonMsgObject.Value<int>("message_type");
            m_strEquipmentID = jsonMsgObject["equipment_id"].ToString();

            // Heartbeats skip these keys, which leaves WorkflowID, ExperimentID, Method and
            // Description null.
            if (this.MessageType != MESSAGE_TYPE_HEARTBEAT)
            {
                m_strWorkflowID = jsonMsgObject["workflow_id"].ToString();
                m_strExperimentID = jsonMsgObject["experiment_id"].ToString();
                m_strMethod = jsonMsgObject["method"].ToString();
                m_strDescription = jsonMsgObject["description"].ToString();                
            }
            // Only task (1) and query (2) requests carry parameters, estimate_time and timeout;
            // other types get null and zeros.
            if(this.MessageType == MESSAGE_TYPE_TASK || this.MessageType == MESSAGE_TYPE_QUERY)
            {

                m_jsonParameters = jsonMsgObject.Value<JObject>("parameters");
                m_iEstimateTime = jsonMsgObject.Value<int>("estimate_time");

                m_iTimeout = jsonMsgObject.Value<int>("timeout");
            }
            else
            {
                m_jsonParameters = null;
                m_iEstimateTime = 0;
                m_iTimeout = 0;
            }

            // troubleshoot is read only for type 3; a task request, for example, gets 0.
            if (this.MessageType == MESSAGE_TYPE_TROUBLESHOOT)
                m_iTroubleshoot = jsonMsgObject.Value<int>("troubleshoot");
            else
                m_iTroubleshoot = 0;
            // "expired" is read for every type, heartbeats included.
            m_lExpiredTime = jsonMsgObject.Value<long>("expired");


            m_strTimestamp = jsonMsgObject["timestamp"].ToString();
        }
    }
    /// <summary>
    /// Parsed form of a response. Which keys are required depends on message_type and, for finish
    /// messages, on method_status.
    /// </summary>
    public class ResMessage : CalrerexDriverMessage
    {
        private JObject m_jsonData;
        private int m_iMethodStatus;

        private string m_strErrorCode;
        private string m_strErrorText;

        private int m_iConnected;
        private int m_iEquipmentStatus;
        private long m_lExpiredTime;


        public JObject Data
        {
            get
            {
                return m_jsonData;
            }
        }
        public int MethodStatus
        {
            get
            {
                return m_iMethodStatus;
            }
        }
        
        public string ErrorCode
        {
            get
            {
                return m_strErrorCode;
            }
        }
        public string ErrorText
        {
            get
            {
                return m_strErrorText;
            }
        }

        public int Troubleshoot
        {
            get
            {
                return m_iTroubleshoot;
            }
        }

        public int Connected
        {
            get
            {
                return m_iConnected;
            }
        }
        public int EquipmentStatus
        {
            get
            {
                return m_iEquipmentStatus;
            }
        }
        public long ExpiredTime
        {
            get
            {
                return m_lExpiredTime;
            }
        }

        /// <summary>
        /// As in ReqMessage, a required key that is missing when read with the indexer throws
        /// NullReferenceException.
        /// </summary>
        public ResMessage(string message)
        {
            JObject jMsgObject = (JObject)JsonConvert.DeserializeObject(message);

            m_strGUID = jMsgObject["guid"].ToString();
            // Unlike in ReqMessage, endpoint is optional here and defaults to 0.
            if (jMsgObject.ContainsKey("endpoint"))
                m_strEndpoint = jMsgObject.Value<int>("endpoint");
            else
                m_strEndpoint = 0;
            m_strMessageID = jMsgObject["message_id"].ToString();
            m_iMessageType = jMsgObject.Value<int>("message_type");
            m_strEquipmentID = jMsgObject["equipment_id"].ToString();

            // equipment_status is read for every response type.
            m_iEquipmentStatus = jMsgObject.Value<int>("equipment_status");

            // Without expired_time, the expiry is the largest DateTime tick count, a time that no
            // other DateTime value exceeds.
            if (jMsgObject.ContainsKey("expired_time"))
            {
                m_lExpiredTime = jMsgObject.Value<long>("expired_time");
            }
            else
            {
                m_lExpiredTime = DateTime.MaxValue.Ticks;
            }

            // Connected is read only for heartbeats, where it defaults to 0 if absent, and it
            // stays 0 for every other type. Those other types must carry workflow_id,
            // experiment_id and method instead.
            if (MessageType != MESSAGE_TYPE_HEARTBEAT)
            {
                m_strWorkflowID = jMsgObject["workflow_id"].ToString();
                m_strExperimentID = jMsgObject["experiment_id"].ToString();
                m_strMethod = jMsgObject["method"].ToString();
            }
            else
            {
                if (jMsgObject.ContainsKey("connected"))
                    m_iConnected = jMsgObject.Value<int>("connected");
                else
                    m_iConnected = 0;
            }

            // Only finish (5) responses carry data and method_status; other types report
            // METHOD_STATUS_NULL and null error strings.
            if (MessageType == MESSAGE_TYPE_FINISH)
            {
                m_jsonData = jMsgObject.Value<JObject>("data");

                m_iMethodStatus = jMsgObject.Value<int>("method_status");

                // A completed finish uses empty error strings rather than null. Any other status,
                // such as FAILED (3), must supply error_code, error_text and troubleshoot.
                if (this.MethodStatus == METHOD_STATUS_COMPLETED)
                {
                    m_strErrorCode = "";
                    m_strErrorText = "";
                    m_iTroubleshoot = 0;
                }
                else
                {
                    m_strErrorCode = jMsgObject["error_code"].ToString();
                    m_strErrorText = jMsgObject["error_text"].ToString();
                    m_iTroubleshoot = jMsgObject.Value<int>("troubleshoot");
                }

            }
            else
            {
                m_jsonData = null;
                m_iMethodStatus = METHOD_STATUS_NULL;
                m_strErrorCode = null;
                m_strErrorText = null;
                m_iTroubleshoot = 0;
            }
            m_strTimestamp = jMsgObject["timestamp"].ToString();
        }
    }

    /// <summary>
    /// Base of the outgoing messages built in reply to a request. The base ToJObject yields an
    /// empty object, so the subclasses supply the real JSON.
    /// </summary>
    public class PostMessage
    {
        private string m_strMessageType;

        private string m_strMessageID;
        private string m_strEquipmentID;
        private string m_strWorkflowID;
        private string m_strExperimentID;
        /// <summary>
        /// message_id of the request this message answers, while MessageID itself is freshly
        /// generated.
        /// </summary>
        private string m_strMethodMessageID;
        private string m_strMethod;

        private string m_strTimestamp;
        /// <summary>
        /// Protected so that subclass constructors can set it; the base constructor leaves it at 0.
        /// </summary>
        protected long m_lExpiredTime;

        public string MessageType
        {
            get
            {
                return m_strMessageType;
            }
        }
        public string MessageID
        {
            get
            {
                return m_strMessageID;
            }
        }

        public string EquipmentID
        {
            get
            {
                return m_strEquipmentID;
            }
        }
        public string WorkflowID
        {
            get
            {
                return m_strWorkflowID;
            }
        }
        public string ExperimentID
        {
            get
            {
                return m_strExperimentID;
            }
        }
        public string MethodMessageID
        {
            get
            {
                return m_strMethodMessageID;
            }
        }
        public string Method
        {
            get
            {
                return m_strMethod;
            }
        }
        public long ExpiredTime
        {
            get
            {
                return m_lExpiredTime;
            }
        }

        public string Timestamp
        {
            get
            {
                return m_strTimestamp;
            }
        }

        /// <summary>
        /// Generates a new GUID as MessageID and copies the identifiers from the request. Timestamp
        /// is the local time, formatted by the current culture.
        /// </summary>
        public PostMessage(ReqMessage rMessage)
        {
            m_strMessageID = Guid.NewGuid().ToString();
            m_strEquipmentID = rMessage.EquipmentID;
            m_strWorkflowID = rMessage.WorkflowID;
            m_strExperimentID = rMessage.ExperimentID;
            m_strMethodMessageID = rMessage.MessageID;
            m_strMethod = rMessage.Method;

            m_strTimestamp = DateTime.Now.ToString();
        }

        public virtual JObject ToJObject()
        {
             return JObject.FromObject(new { });
        }
    }

    /// <summary>
    /// Outgoing message of type "data" that carries a JSON object.
    /// </summary>
    public class DataObjectMessage : PostMessage
    {
        private string m_strMessageType;

        private JObject m_jsonData;


        public string MessageType
        {
            get
            {
                return m_strMessageType;
            }
        }
        public JObject Data
        {
            get
            {
                return m_jsonData;
            }
        }

        /// <summary>
        /// Without an expiry argument, the expiry is the largest DateTime tick count.
        /// </summary>
        public DataObjectMessage(ReqMessage rMessage, JObject obj) : base(rMessage)
        {
            m_strMessageType = "data";
            m_jsonData = obj;

            this.m_lExpiredTime = DateTime.MaxValue.Ticks;
        }

        /// <summary>
        /// The expiry is stored exactly as given, with no comparison against the current time.
        /// </summary>
        public DataObjectMessage(ReqMessage rMessage, JObject obj, long expired) : base(rMessage)
        {
            m_strMessageType = "data";
            m_jsonData = obj;

            this.m_lExpiredTime = expired;
        }

        /// <summary>
        /// Builds a new object on each call, using the property names as JSON keys. timestamp is
        /// the time of this call, not the Timestamp set in the constructor, and a null Data becomes
        /// a JSON null.
        /// </summary>
        public override JObject ToJObject()
        {
            JObject jsonRet = JObject.FromObject(new
            {
                message_type = this.MessageType,
                message_id = MessageID,
                method = Method,
                equipment_id = EquipmentID,
                workflow_id = WorkflowID,
                experiment_id = ExperimentID,
                method_message_id = MethodMessageID,
                expired_time = ExpiredTime,
                data = Data,
                timestamp = DateTime.Now
            });

            return jsonRet;
          }
        /// <summary>
        /// JObject.ToString gives indented JSON.
        /// </summary>
        public override string ToString()
        {
            return ToJObject().ToString();
        }
    }
    /// <summary>
    /// Outgoing message of type "file"; it sends the path string under "file", not the file's
    /// contents.
    /// </summary>
    public class FileObjectMessage : PostMessage
    {
        private string m_strMessageType;

        private string m_strFilepath;

        public string MessageType
        {
            get
            {
                return m_strMessageType;
            }
        }
        public string FilePath
        {
            get
            {
                return m_strFilepath;
            }
        }

        public FileObjectMessage(ReqMessage rMessage, string fileFullPath) : base(rMessage)
        {
            m_strMessageType = "file";
            m_strFilepath = fileFullPath;

            this.m_lExpiredTime = DateTime.MaxValue.Ticks;
        }

        public FileObjectMessage(ReqMessage rMessage, string fileFullPath, long expired) : base(rMessage)
        {
            m_strMessageType = "file";
            m_strFilepath = fileFullPath;

            this.m_lExpiredTime = expired;
        }

        /// <summary>
        /// Same keys as the data message, with file in place of data.
        /// </summary>
        public override JObject ToJObject()
        {
            JObject jsonRet = JObject.FromObject(new
            {
                message_type = this.MessageType,
                message_id = MessageID,
                method = Method,
                equipment_id = EquipmentID,
                workflow_id = WorkflowID,
                experiment_id = ExperimentID,
                method_message_id = MethodMessageID,
                file = m_strFilepath,
                expired_time = ExpiredTime,
                timestamp = DateTime.Now
            });

            return jsonRet;
        }
        public override string ToString()
        {
            return ToJObject().ToString();
        }
    }
    /// <summary>
    /// Outgoing message of type "error" whose JSON is the supplied error object alone.
    /// </summary>
    public class ErrorObjectMessage : PostMessage
    {
        private string m_strMessageType;

        private JObject m_jsonError;


        public string MessageType
        {
            get
            {
                return m_strMessageType;
            }
        }
        public JObject Data
        {
            get
            {
                return m_jsonError;
            }
        }

        /// <summary>
        /// Without an expiry argument, the expiry is the largest tick count, although ToJObject
        /// does not emit it.
        /// </summary>
        public ErrorObjectMessage(ReqMessage rMessage, JObject obj) : base(rMessage)
        {
            m_strMessageType = "error";
            m_jsonError = obj;

            this.m_lExpiredTime = DateTime.MaxValue.Ticks;
        }

        public ErrorObjectMessage(ReqMessage rMessage, JObject obj, long expired_time) : base(rMessage)
        {
            m_strMessageType = "error";
            m_jsonError = obj;

            this.m_lExpiredTime = expired_time;
        }

        /// <summary>
        /// Returns the stored object itself, with no identifiers, type or expiry added, so changes
        /// to the result change this message. A null error object makes ToString throw
        /// NullReferenceException.
        /// </summary>
        public override JObject ToJObject()
        {
            return m_jsonError;
        }
        public override string ToString()
        {
            return ToJObject().ToString();
        }
    }

}
