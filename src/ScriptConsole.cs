/*
 * Opens a Win32 console beside the Unity player, mirrors Unity log messages into it and lets a
 * user type Lua or console commands. Init allocates the console, opens its input and output
 * handles, subscribes OnConsoleOutput to Application.logMessageReceived and starts a background
 * reader thread; text in both directions is GBK. ConsoleDaemon reads one line at a time and passes
 * it to GameThreadQueue.Dispatch, whose callback OnConsoleInput handles the exit marker, cls and
 * '--' commands, or runs the text through LuaManager.DoString. Shutdown clears m_IsInit, wakes the
 * reader, waits for m_DaemonExited, then unsubscribes and releases the console.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using UnityEngine;
using LuaInterface;
using Debugger = UnityEngine.Debug;

internal class ScriptConsole
{
	private struct CONSOLE_SCREEN_BUFFER_INFO
	{
		public COORD dwSize;
		public COORD dwCursorPosition;
		public ushort wAttributes;
		public SMALL_RECT srWindow;
		public COORD dwMaximumWindowSize;
	}

	private struct COORD
	{
		public short X;
		public short Y;
	}

	private struct SMALL_RECT
	{
		public short Left;
		public short Top;
		public short Right;
		public short Bottom;
	}

	/// <summary>
	/// Set by Init and cleared by Shutdown; the reader loop runs only while it is true.
	/// </summary>
	private static bool m_IsInit = false;
	/// <summary>
	/// Set by the reader thread when its loop ends; Shutdown spins on it.
	/// </summary>
	private static bool m_DaemonExited = false;
	/// <summary>
	/// A single ReadConsoleA call fills at most these 1024 bytes.
	/// </summary>
	private static byte[] m_RecvBuf = null;
	private static IntPtr m_InputHandle;
	private static IntPtr m_OutputHandle;
	// The highest LogType written to the console; -1 writes nothing.
	private static int m_LogLevel = (int)LogType.Exception;

	private const int VK_RETURN = 13;
	private const int WM_KEYDOWN = 256;
	private const int SC_CLOSE = 0xf060;
	private const int MF_BYCOMMAND = 0;
	private const int STD_INPUT_HANDLE = -10;
	private const int STD_OUTPUT_HANDLE = -11;
	private const int ERROR_SUCCESS = 0;
	private const int ERROR_ACCESS_DENIED = 5;
	private const int ERROR_PIPE_NOT_CONNECTED = 233;
	private const uint GENERIC_READ = 0x80000000;
	private const uint GENERIC_WRITE = 0x40000000;
	private const uint GENERIC_EXECUTE = 0x20000000;
	private const uint GENERIC_ALL = 0x10000000;
	private const uint FILE_SHARE_READ = 0x00000001;
	private const uint FILE_SHARE_WRITE = 0x00000002;
	private const uint FILE_SHARE_DELETE = 0x00000004;
	private const uint CREATE_NEW = 1;
	private const uint CREATE_ALWAYS = 2;
	private const uint OPEN_EXISTING = 3;
	private const uint OPEN_ALWAYS = 4;
	private const uint TRUNCATE_EXISTING = 5;
	private const ushort FOREGROUND_BLUE = 0x0001;
	private const ushort FOREGROUND_GREEN = 0x0002;
	private const ushort FOREGROUND_RED = 0x0004;
	private const ushort FOREGROUND_INTENSITY = 0x0008;
	private const ushort FOREGROUND_BLACK = 0x0000;
	private const ushort FOREGROUND_CYAN = FOREGROUND_BLUE | FOREGROUND_GREEN;
	private const ushort FOREGROUND_MAGENTA = FOREGROUND_RED | FOREGROUND_BLUE;
	private const ushort FOREGROUND_YELLOW = FOREGROUND_RED | FOREGROUND_GREEN;
	private const ushort FOREGROUND_WHITE = FOREGROUND_RED | FOREGROUND_GREEN | FOREGROUND_BLUE;
	private const ushort FOREGROUND_GRAY = FOREGROUND_INTENSITY;

	private const string Kernel32 = "Kernel32.dll";

	[DllImport(Kernel32)]
	static extern uint GetLastError();

	[DllImport(Kernel32)]
	static extern Int32 AllocConsole();

	[DllImport(Kernel32)]
	static extern Int32 FreeConsole();

	[DllImport(Kernel32)]
	static extern IntPtr GetStdHandle(uint nStdHandle);

	[DllImport(Kernel32)]
	static extern Int32 CloseHandle(IntPtr hObject);

	[DllImport(Kernel32)]
	static extern Int32 DeleteMenu(IntPtr hMenu, uint uPosition, uint uFlags);

	[DllImport(Kernel32)]
	static extern IntPtr GetSystemMenu(IntPtr hWnd, Int32 bRevert);

	[DllImport(Kernel32)]
	static extern IntPtr GetConsoleWindow();

	[DllImport(Kernel32)]
	static extern Int32 WriteConsoleA(IntPtr hConsoleOutput, byte[] lpBuffer, uint nNumberOfCharsToWrite, out uint lpNumberOfCharsWritten, IntPtr lpReserved);

	[DllImport(Kernel32, SetLastError = true)]
	static extern Int32 ReadConsoleA(IntPtr hConsoleInput, byte[] lpBuffer, uint nNumberOfCharsToRead, out uint lpNumberOfCharsRead, IntPtr pInputControl);

	[DllImport(Kernel32)]
	static extern Int32 SetConsoleTextAttribute(IntPtr hConsoleOutput, ushort wAttributes);

	[DllImport(Kernel32)]
	static extern Int32 GetConsoleScreenBufferInfo(IntPtr hConsoleOutput, out CONSOLE_SCREEN_BUFFER_INFO lpConsoleScreenBufferInfo);

	[DllImport(Kernel32)]
	static extern Int32 FillConsoleOutputAttribute(IntPtr hConsoleOutput, ushort wAttribute, uint nLength, COORD dwWriteCoord, out uint lpNumberOfAttrsWritten);

	[DllImport(Kernel32)]
	static extern Int32 FillConsoleOutputCharacterA(IntPtr hConsoleOutput, byte cCharacter, uint nLength, COORD dwWriteCoord, out uint lpNumberOfCharsWritten);

	[DllImport(Kernel32)]
	static extern Int32 SetConsoleCursorPosition(IntPtr hConsoleOutput, COORD dwCursorPosition);

	[DllImport(Kernel32)]
	static extern IntPtr CreateFileA(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

	[DllImport("User32.Dll", EntryPoint = "PostMessageA")]
	static extern bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

	// GBK comes from the code-pages provider under .NET.
	static ScriptConsole()
	{
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
	}

	/// <summary>
	/// A second call while initialised does nothing. If any step throws, the flag is reset so Init
	/// can be tried again.
	/// </summary>
	public static void Init()
	{
		if (m_IsInit == true)
			return;

		m_IsInit = true;
		try
		{
			m_RecvBuf = new byte[1024];
			AllocConsole();
			// CONIN$ and CONOUT$ open the console's own input and output buffers rather than the
			// process's standard handles.
			m_InputHandle = CreateFileA("CONIN$", GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
			m_OutputHandle = CreateFileA("CONOUT$", GENERIC_READ | GENERIC_WRITE, FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);

			// 注册Application.logMessageReceived事件
			Application.logMessageReceived += OnConsoleOutput;

			// 设置输出输入编码
			Console.OutputEncoding = Encoding.GetEncoding("GBK");
			Console.InputEncoding = Encoding.GetEncoding("GBK");

			// 启动Console输入Daemon
			Thread thread = new Thread(ConsoleDaemon);
			thread.IsBackground = true;
			// Cleared before the thread starts, so a thread that exits at once is not overwritten.
			m_DaemonExited = false;
			thread.Start();
		}
		catch (Exception e)
		{
			Debugger.LogException(e);
			m_IsInit = false;
		}
	}

	public static void Shutdown()
	{
		if (m_IsInit == false)
			return;

		m_IsInit = false;
		// Posts an Enter key-down to the console window to wake the reader's pending read, so its
		// loop can see m_IsInit is false and end.
		PostMessage(GetConsoleWindow(), WM_KEYDOWN, VK_RETURN, 0);

		// This blocks the calling thread until ConsoleDaemon sets m_DaemonExited.
		while (m_DaemonExited == false)
		{
			Debugger.Log("Waiting for console exit");
			Thread.Sleep(100);
		}

		Application.logMessageReceived -= OnConsoleOutput;
		// On Windows 10 the console is freed before the handles are closed; on other systems the
		// handles are closed first.
		if (SystemInfo.operatingSystem.StartsWith("Windows 10"))
		{
			FreeConsole();
			if (m_InputHandle != IntPtr.Zero)
				CloseHandle(m_InputHandle);
			if (m_OutputHandle != IntPtr.Zero)
				CloseHandle(m_OutputHandle);
		}
		else
		{
			if (m_InputHandle != IntPtr.Zero)
				CloseHandle(m_InputHandle);
			if (m_OutputHandle != IntPtr.Zero)
				CloseHandle(m_OutputHandle);
			FreeConsole();
		}

		m_InputHandle = IntPtr.Zero;
		m_OutputHandle = IntPtr.Zero;
		m_RecvBuf = null;
	}

	/// <summary>
	/// Each pass writes a "&gt;" prompt and blocks in _ReadConsole; a null result ends the loop.
	/// Every exit path leaves m_DaemonExited true, which Shutdown waits for.
	/// </summary>
	private static void ConsoleDaemon()
	{
		while (m_IsInit)
		{
			try
			{
				_WriteConsole(">");
				string content = _ReadConsole();
				if (content == null)
					break;

				content = content.Trim();

				// content is declared inside the loop, so each dispatched callback captures its
				// own line.
				GameThreadQueue.Dispatch(delegate ()
				{
					OnConsoleInput(content);
				});
			}
			catch (ThreadAbortException)
			{
				m_DaemonExited = true;
				break;
			}
			catch (Exception e)
			{
				Debugger.LogError(e);
				break;
			}
		}

		m_DaemonExited = true;
	}

	/// <summary>
	/// Checks run in order. "." or the full-width "。" shuts the console down, "cls" clears it, a
	/// "--" prefix goes to OnConsoleCommand, a leading backtick or apostrophe prints the value of
	/// the remaining expression, and anything else is run as a Lua chunk named "Win32Console". For
	/// example, "'1+2" becomes "print(tostring(1+2))".
	/// </summary>
	private static void OnConsoleInput(string content)
	{
		if (content == "." || content == "。")
		{
			Shutdown();
			return;
		}

		if (content == "cls")
		{
			_ClearConsole();
			return;
		}

		if (content.StartsWith("--"))
		{
			OnConsoleCommand(content);
			return;
		}

		if (content.StartsWith("`") || content.StartsWith("'"))
		{
			content = string.Format("print(tostring({0}))", content.Substring(1));
			LuaManager.DoString(content, "Win32Console");
		}
		else
		{
			LuaManager.DoString(content, "Win32Console");
		}
	}

	private static void OnConsoleOutput(string content, string stackTrace, LogType level)
	{
		// Unity's LogType runs Error 0, Assert 1, Warning 2, Log 3, Exception 4. The default
		// Exception level passes all five, "error" passes only Error, and -1 passes none.
		if ((int)level > m_LogLevel)
			return;
		content = content + "\r\n";
		_WriteConsole(content);
	}

	private static void _ClearConsole()
	{
		CONSOLE_SCREEN_BUFFER_INFO info = new CONSOLE_SCREEN_BUFFER_INFO();
		COORD coord = new COORD();
		coord.X = 0;
		coord.Y = 0;
		GetConsoleScreenBufferInfo(m_OutputHandle, out info);
		// A buffer 80 columns by 300 rows gives 24000 cells, each filled with a space and the
		// current attribute before the cursor returns to 0,0.
		uint size = (uint)(info.dwSize.X * info.dwSize.Y);
		uint written;
		FillConsoleOutputCharacterA(m_OutputHandle, (byte)' ', size, coord, out written);
		FillConsoleOutputAttribute(m_OutputHandle, info.wAttributes, size, coord, out written);
		SetConsoleCursorPosition(m_OutputHandle, coord);
	}

	private static string _ReadConsole()
	{
		uint n;
		if (ReadConsoleA(m_InputHandle, m_RecvBuf, (uint)m_RecvBuf.Length, out n, IntPtr.Zero) == 0)
		{
			uint err = (uint)Marshal.GetLastWin32Error();
			// These codes mean the console is gone or the read was cut off, and return null so the
			// reader stops. Other codes are logged and then fall through to the byte-count check.
			if (err == ERROR_PIPE_NOT_CONNECTED || err == ERROR_ACCESS_DENIED || err == ERROR_SUCCESS)
				return null;

			Debugger.LogErrorFormat("Console daemon receive a error. code={0}", err);
		}

		if (n == 0)
			return null;

		// The decoded text keeps the trailing line break; ConsoleDaemon trims it.
		return Encoding.GetEncoding("GBK").GetString(m_RecvBuf, 0, (int)n);
	}

	private static void _WriteConsole(string content)
	{
		Encoding gb = Encoding.GetEncoding("GBK");
		byte[] bytes = gb.GetBytes(content);
		uint written;
		// The length passed is the GBK byte count of the text.
		WriteConsoleA(m_OutputHandle, bytes, (uint)bytes.Length, out written, IntPtr.Zero);
	}

	private static void OnConsoleCommand(string content)
	{
		// Splits on single spaces, so a doubled space yields an empty token and a command line
		// with three parts, which the argument handlers reject.
		string[] arguments = content.Split(' ');
		switch (arguments[0])
		{
			case "--help":
				{
					OnCommandHelp();
					break;
				}
			case "--packet":
			{
				OnCommandPacket(arguments);
				break;
			}
			case "--clear":
			{
				OnCommandClear();
				break;
			}
			case "--loglevel":
			{
				OnCommandLogLevel(arguments);
				break;
			}
			default:
			{
				_WriteConsole("Unkown command.");
				OnCommandHelp();
				break;
			}
		}
	}

	private static void OnCommandHelp()
	{
		string helpInfo = @"usage: [--help] [--clear] [--packet arg] [--loglevel arg]

    help: Show help information

    clear: Clear console screen

    packet [show/hide]: Show/hide socket packet content

    loglevel [none/error/assert/warning/log/exception]: Change console's output log level

    stacktrace [enable/disable]: Enable/disable script stack trace
";

		_WriteConsole(helpInfo);
	}

	private static void OnCommandClear()
	{
		_ClearConsole();
		// A fresh prompt is written after the screen is wiped.
		_WriteConsole(">");
	}

	private static void OnCommandPacket(string[] arguments)
	{
		// Needs exactly "show" or "hide" as the only argument; anything else prints an error and
		// the help text.
		if (arguments.Length == 2)
		{
			if (arguments[1] == "show")
			{
				Network.EnableDebugInfo(true);
				return;
			}
			else if (arguments[1] == "hide")
			{
				Network.EnableDebugInfo(false);
				return;
			}
		}

		_WriteConsole("Invalid packet command.");
		OnCommandHelp();
	}

	private static void OnCommandLogLevel(string[] arguments)
	{
		// Needs exactly one argument; each name sets the highest LogType that OnConsoleOutput lets
		// through, and "none" sets -1.
		if (arguments.Length == 2)
		{
			if (arguments[1] == "none")
			{
				m_LogLevel = -1;
				return;
			}
			else if (arguments[1] == "error")
			{
				m_LogLevel = (int)LogType.Error;
				return;
			}
			else if (arguments[1] == "assert")
			{
				m_LogLevel = (int)LogType.Assert;
				return;
			}
			else if (arguments[1] == "warning")
			{
				m_LogLevel = (int)LogType.Warning;
				return;
			}
			else if (arguments[1] == "log")
			{
				m_LogLevel = (int)LogType.Log;
				return;
			}
			else if (arguments[1] == "exception")
			{
				m_LogLevel = (int)LogType.Exception;
				return;
			}
		}


		_WriteConsole("Invalid log level");
		OnCommandHelp();
	}
}
