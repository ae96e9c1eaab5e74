using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace ALDEREL.PTZ.Core.Onvif.WsSecurity
{
    /// <summary>
    /// Provides a Password Digest authentication behavior for the client runtime.
    /// </summary>
    public class PasswordDigestBehavior : IEndpointBehavior
    {
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the time difference between the PC and the device.
        /// </summary>
        public double DeviceTimeOffset { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordDigestBehavior"/> class.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        public PasswordDigestBehavior(string username, string password)
        {
            // DeviceTimeOffset keeps its default of 0 with this constructor.
            Username = username;
            Password = password;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordDigestBehavior"/> class.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="deviceTimeOffset">The time difference between the PC and the device.</param>
        public PasswordDigestBehavior(string username, string password, double deviceTimeOffset)
        {
            Username = username;
            Password = password;
            DeviceTimeOffset = deviceTimeOffset;
        }

        #region IEndpointBehavior Members

        /// <summary>
        /// Not implemented.
        /// </summary>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Adds Password Digest authentication setting to client run-time.
        /// </summary>
        /// <param name="endpoint"><see cref="ServiceEndpoint"/> to apply client behavior</param>
        /// <param name="clientRuntime"></param>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // The inspector receives the current values, so reassigning Username, Password or
            // DeviceTimeOffset later does not reach inspectors already added to a client runtime.
            clientRuntime.MessageInspectors.Add(new PasswordDigestMessageInspector(Username, Password, DeviceTimeOffset));
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public void Validate(ServiceEndpoint endpoint)
        {
        }

        #endregion
    }
}
