/*
 * Parses request and response JSON into ReqMessage and ResMessage and builds reply messages from a
 * request. It checks which fields each message_type fills and which it leaves null, zero or empty.
 * The shared Head and Work fragments are joined into whole JSON objects.
 */
using System;
using Newtonsoft.Json.Linq;
using RalvaVio.Automation.Library.HxDriverLib.Messaging;
using Xunit;

namespace HxDriverLib.Tests
{
    public class MessagingTests
    {
        /// <summary>
        /// The header fields present in every request. "endpoint" is read into LocalEndpoint and
        /// "expired" into ExpiredTime.
        /// </summary>
        private const string Head = "\"guid\":\"g1\",\"endpoint\":7,\"message_id\":\"m1\",\"equipment_id\":\"e1\",\"expired\":99,\"timestamp\":\"t1\"";
        private const string Work = "\"workflow_id\":\"w1\",\"experiment_id\":\"x1\",\"method\":\"move\",\"description\":\"d1\"";

        private static ReqMessage Task()
        {
            // message_type 1 is a task request carrying parameters, an estimate and a timeout.
            return new ReqMessage("{" + Head + "," + Work + ",\"message_type\":1,\"parameters\":{\"pos\":3},\"estimate_time\":5,\"timeout\":60}");
        }

        [Fact]
        public void ParsesRequests()
        {
            ReqMessage task = Task();
            Assert.Equal(("g1", 7, "m1", "e1", "w1", "x1"), (task.GUID, task.LocalEndpoint, task.MessageID, task.EquipmentID, task.WorkflowID, task.ExperimentID));
            Assert.Equal(("move", "d1", 3, 5, 60, 99L, "t1"), (task.Method, task.Description, (int)task.Parameters["pos"], task.EstimateTime, task.Timeout, task.ExpiredTime, task.Timestamp));

            // A type 0 request carries only the header, and Method and Parameters stay null.
            ReqMessage heartbeat = new ReqMessage("{" + Head + ",\"message_type\":0}");
            Assert.Null(heartbeat.Method);
            Assert.Null(heartbeat.Parameters);

            ReqMessage query = new ReqMessage("{" + Head + "," + Work + ",\"message_type\":2,\"parameters\":{\"q\":1},\"estimate_time\":1,\"timeout\":2,\"troubleshoot\":4}");
            // Type 2 reads parameters but leaves Troubleshoot at 0 even though the JSON gives 4.
            Assert.Equal((1, 0), ((int)query.Parameters["q"], query.Troubleshoot));

            ReqMessage troubleshoot = new ReqMessage("{" + Head + "," + Work + ",\"message_type\":3,\"parameters\":{\"q\":1},\"troubleshoot\":4}");
            // Type 3 reads the method and troubleshoot value but leaves Timeout at 0 and
            // Parameters null, even though parameters are present.
            Assert.Equal(("move", 4, 0), (troubleshoot.Method, troubleshoot.Troubleshoot, troubleshoot.Timeout));
            Assert.Null(troubleshoot.Parameters);

            // A JSON null for parameters yields a C# null.
            Assert.Null(new ReqMessage("{" + Head + "," + Work + ",\"message_type\":1,\"parameters\":null,\"estimate_time\":5,\"timeout\":60}").Parameters);
        }

        [Fact]
        public void ParsesResponses()
        {
            const string head = "\"guid\":\"g1\",\"message_id\":\"m1\",\"equipment_id\":\"e1\",\"equipment_status\":1,\"timestamp\":\"t1\"";
            const string work = "\"workflow_id\":\"w1\",\"experiment_id\":\"x1\",\"method\":\"move\"";

            ResMessage heartbeat = new ResMessage("{" + head + ",\"message_type\":0,\"connected\":1,\"expired_time\":123}");
            // Without an endpoint field, LocalEndpoint is 0.
            Assert.Equal((1, 1, 0, 123L), (heartbeat.Connected, heartbeat.EquipmentStatus, heartbeat.LocalEndpoint, heartbeat.ExpiredTime));
            Assert.Equal(CalrerexDriverMessage.METHOD_STATUS_NULL, heartbeat.MethodStatus);
            Assert.Null(heartbeat.ErrorCode);

            // A type 5 response without error fields gives empty strings rather than null for
            // ErrorCode and ErrorText.
            ResMessage completed = new ResMessage("{" + head + "," + work + ",\"endpoint\":3,\"message_type\":5,\"method_status\":2,\"data\":{\"ok\":true}}");
            Assert.Equal(("move", 3, 2, "", ""), (completed.Method, completed.LocalEndpoint, completed.MethodStatus, completed.ErrorCode, completed.ErrorText));
            Assert.True((bool)completed.Data["ok"]);
            // Without expired_time, ExpiredTime defaults to DateTime.MaxValue.Ticks.
            Assert.Equal(DateTime.MaxValue.Ticks, completed.ExpiredTime);

            ResMessage failed = new ResMessage("{" + head + "," + work + ",\"message_type\":5,\"method_status\":3,\"data\":null,\"error_code\":\"E7\",\"error_text\":\"jammed\",\"troubleshoot\":2}");
            Assert.Equal((3, "E7", "jammed", 2), (failed.MethodStatus, failed.ErrorCode, failed.ErrorText, failed.Troubleshoot));
            // "data": null gives a null Data.
            Assert.Null(failed.Data);
        }

        [Fact]
        public void BuildsReplies()
        {
            ReqMessage request = Task();

            JObject data = new DataObjectMessage(request, JObject.Parse("{\"pos\":4}")).ToJObject();
            // The reply copies the request's method and ids and carries the request's message id
            // as method_message_id.
            Assert.Equal(("data", "move", "e1", "w1", "x1", "m1"), ((string)data["message_type"], (string)data["method"], (string)data["equipment_id"], (string)data["workflow_id"], (string)data["experiment_id"], (string)data["method_message_id"]));
            Assert.Equal((4, DateTime.MaxValue.Ticks), ((int)data["data"]["pos"], (long)data["expired_time"]));
            // The reply gets a message_id of its own.
            Assert.NotEqual("m1", (string)data["message_id"]);

            JObject file = JObject.Parse(new FileObjectMessage(request, "/data/result.csv", 20).ToString());
            // The third constructor argument becomes expired_time.
            Assert.Equal(("file", "/data/result.csv", 20L, "m1"), ((string)file["message_type"], (string)file["file"], (long)file["expired_time"], (string)file["method_message_id"]));

            JObject error = JObject.Parse("{\"error_code\":\"E1\",\"error_text\":\"bad\"}");
            ErrorObjectMessage errorMessage = new ErrorObjectMessage(request, error);
            // ErrorObjectMessage hands back the very JObject it was given, so its text matches
            // that object's.
            Assert.Same(error, errorMessage.ToJObject());
            Assert.Equal(error.ToString(), errorMessage.ToString());
        }
    }
}
