using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace MelreLor
{
    /// <summary>
    /// Channel to the remote units of an account through the remote-device server.
    /// </summary>
    /// <remarks>
    /// The protocol is JSON over HTTP. Each request is a POST of a JSON object, with the account's
    /// login, password and id, to http://address:port/api/...; the server refuses a wrong account
    /// with an HTTP error. "units" answers {units: [{serial, name, firmware, bootloader,
    /// settingsType, state, tasks: [task names]}]}; "jobs" {serial, task} starts the named update
    /// task of a unit and answers {job}; "job" {job} answers its {progress, state: running, done or
    /// failed, message}.
    /// </remarks>
    public class WebDeviceProvider : DeviceProvider
    {
        private readonly string url;
        private readonly string login;
        private readonly string password;
        private readonly string id;
        private readonly Dictionary<string, Device> units = new Dictionary<string, Device>();
        private Thread thread;
        private bool terminateRequest;

        public WebDeviceProvider(string address, int port, string login, string password, string id)
        {
            this.url = $"http://{address}:{port}/api/";
            this.login = login;
            this.password = password;
            this.id = id;
        }

        public override DeviceProvider.Type InterfaceType { get { return Type.WEB; } }

        public override void OpenProvider()
        {
            if (thread != null && thread.IsAlive)
            {
                if (!terminateRequest)
                    return;
                thread.Join();
            }
            terminateRequest = false;
            PublishProviderState(ProviderState.Connecting, 0, null);
            thread = new Thread(ThreadFunction) { IsBackground = true, Name = "WebDeviceProvider" };
            thread.Start();
        }

        /// <summary>
        /// The thread removes the units and reports Stopped on its own: it is not waited for, as a
        /// window's handlers may be waiting for the window's thread.
        /// </summary>
        public override void CloseProvider()
        {
            terminateRequest = true;
        }

        /// <summary>
        /// Lists the account's units until the provider closes or the server can't be reached or
        /// refuses the account, and runs the update task released on one of them at a time.
        /// </summary>
        private void ThreadFunction()
        {
            string error = null;
            try
            {
                while (!terminateRequest)
                {
                    JArray list = (JArray)Request("units", new JObject())["units"];
                    if (State != ProviderState.Connected)
                        PublishProviderState(ProviderState.Connected, 100, null);
                    UpdateUnits(list.Cast<JObject>().ToArray(), false);

                    ProcessTasks_BeforeExecution();
                    DeviceTask task = GetNextTask();
                    if (task != null)
                        RunTask(task);
                    ProcessTasks_AfterExecution();
                    Thread.Sleep(300);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            foreach (Device device in units.Values)
                RemoveDevice(device);
            units.Clear();
            PublishProviderState(ProviderState.Stopped, 0, error);
        }

        /// <summary>
        /// A new unit arrives with its data and its update tasks, waiting to be released by name;
        /// a known one takes the data that changed, and with tasksAgain a listed task that it holds
        /// no longer waiting, as after a run, again; a unit no longer listed is removed.
        /// </summary>
        private void UpdateUnits(JObject[] list, bool tasksAgain)
        {
            foreach (JObject unit in list)
            {
                string serial = (string)unit["serial"];
                Device device;
                bool arrived = !units.TryGetValue(serial, out device);
                if (arrived)
                {
                    device = CreateDeviceBySerial(this, serial, Encoding.ASCII.GetBytes(serial));
                    if (device == null)
                        continue;
                }
                foreach (string name in unit["tasks"])
                    if ((arrived || tasksAgain) && !device.Tasks.Any(x => x.Description == name && x.State < DeviceTask.TaskState.InProgress))
                        device.AddTask(name == "BootloaderUpdate" ? Device.DataType.Bootloader : name == "FirmwareUpdate" ? Device.DataType.Firmware : Device.DataType.Settings,
                            DeviceTask.Type.Set, DeviceTask.Trigger.AtApply, 0, name, null, name, Device.DataLocation.Undefined, null, 600000, false);
                UpdateData(device, Device.DataType.Name, (string)unit["name"]);
                UpdateData(device, Device.DataType.Firmware, (string)unit["firmware"]);
                UpdateData(device, Device.DataType.Bootloader, (string)unit["bootloader"]);
                UpdateData(device, Device.DataType.Settings, (Device.SettingsType)(int)unit["settingsType"]);
                UpdateData(device, Device.DataType.State, (string)unit["state"]);
                if (arrived)
                {
                    device.MarkDeviceAsConnected(serial);
                    UpdateDevices(device, out device);
                    units[serial] = device;
                }
            }
            foreach (string serial in units.Keys.Except(list.Select(x => (string)x["serial"])).ToArray())
            {
                RemoveDevice(units[serial]);
                units.Remove(serial);
            }
        }

        private static void UpdateData(Device device, Device.DataType dataType, object value)
        {
            object stored;
            if (!device.Data.TryGetValue(dataType, out stored) || !Equals(stored, value))
                device.SetData(dataType, Device.DataLocation.Device, value);
        }

        /// <summary>
        /// Starts the task's job on the server and follows its progress until it is done, fails or
        /// the task is cancelled. When a firmware or settings job ends, the units are listed again
        /// before the outcome is told, so that the listed tasks are back before the batch window
        /// frees its checkbox; a bootloader job is the first half of the window's firmware run, which
        /// goes on to the firmware while the bootloader task is gone.
        /// </summary>
        private void RunTask(DeviceTask task)
        {
            task.Start(0);
            try
            {
                JToken job = Request("jobs", new JObject { ["serial"] = task.Device.Serial, ["task"] = task.Description })["job"];
                while (true)
                {
                    if (terminateRequest || task.GetAppField(DeviceTask.DeviceTaskAppField.System_CancelTaskProcess) != null)
                    {
                        StopTaskWithError(task, "Cancelled");
                        return;
                    }
                    JObject answer = Request("job", new JObject { ["job"] = job });
                    if ((string)answer["state"] != "running" && task.Description != "BootloaderUpdate")
                        UpdateUnits(((JArray)Request("units", new JObject())["units"]).Cast<JObject>().ToArray(), true);
                    if ((string)answer["state"] == "failed")
                    {
                        StopTaskWithError(task, (string)answer["message"]);
                        return;
                    }
                    NotifyTaskProgress(task, (int)answer["progress"], (string)answer["message"]);
                    if ((string)answer["state"] == "done")
                    {
                        task.Finish(true, null);
                        return;
                    }
                    Thread.Sleep(300);
                }
            }
            catch (Exception ex)
            {
                StopTaskWithError(task, ex.Message);
                throw;
            }
        }

        private JObject Request(string path, JObject request)
        {
            request["login"] = login;
            request["password"] = password;
            request["id"] = id;
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return JObject.Parse(client.UploadString(url + path, request.ToString()));
            }
        }
    }
}
