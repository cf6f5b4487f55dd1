using System;
using EVDEVAN.Core.Queue;

namespace EVDEVAN.Core.Security
{
	[Flags]
	public enum ISecureSecurityType
	{
		None = 0,
		EnycryptNegotiate = 1,
		CRC = 2
	}

	[Flags]
	public enum ISecureEngineCredentialValidationExceptions
	{
		None = 0
	}

	public enum ISecureEngineState
	{
		EngineCreated,
		EngineNegotiating,
		EngineOpen,
		EngineClosing,
		EngineClosed
	}

	/// <summary>A negotiation step produced data that must go to the peer.</summary>
	public delegate void ChannelSetupStep_delegate(byte[] data_for_peer);

	public delegate void EngineStateChange_delegate(ISecureEngineState new_state, int status);

	public delegate void TextDecrypted_delegate(byte[] decrypted_text, object status);

	public delegate void TextEncrypted_delegate(byte[] encrypted_text);

	/// <summary>
	/// A secure-channel engine: it negotiates a channel with its peer, then encodes outgoing and
	/// decodes incoming data, reporting each through its events.
	/// </summary>
	public interface ISecureEngine : IDisposable
	{
		event ChannelSetupStep_delegate ChannelSetupStep;
		event EngineStateChange_delegate EngineStateChange;
		event TextDecrypted_delegate TextDecrypted;
		event TextEncrypted_delegate TextEncrypted;

		ISecureSecurityType ActualSecurity { get; set; }
		ISecureSecurityType AllowedSecurity { get; }
		ISecureSecurityType RequiredSecurity { get; }
		uint BlockSize { get; }
		ISecureEngineCredentialValidationExceptions CertificateValidationExceptions { get; }
		ISecureEngineState EngineState { get; }
		uint EstablishedChannelAttributes { get; }
		bool IsClient { get; }
		long SteeringNumber { get; }
		ISecureEngineCredentialValidationExceptions ValidationByPasses { get; }

		void DecodeData(QSBDeque the_input_queue);
		bool DecodeData(QSBuffer the_input_buffer);
		void EncodeData(QSBDeque the_input_queue);
		void EncodeData(QSBuffer the_input_buffer);
		byte[] NegotiateChannel(QSBuffer peer_data);
	}
}
