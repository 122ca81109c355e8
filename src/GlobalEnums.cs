/// <summary>
/// Declares global enums outside any namespace: disconnect causes, load states, Lua lexer token
/// codes, property keys and socket events. None of them carries behaviour here, so each enum's
/// numbers are its whole contract. Renumbering or reordering members changes what stored or
/// compared values mean.
/// </summary>
public enum DisType
{
    Exception = 0,
    Disconnect = 1,
}

public enum LoadState
{
    Init = 0,
    LoadAssetBundle = 1,
    LoadAsset = 2,
    Loaded = 3,
    Unload = 4,
}

/// <summary>
/// Codes run consecutively from 258 for TK_AND to 308 for TK_EOF. Reserved words come first, then
/// multi-character symbols, then single operators and punctuation.
/// </summary>
public enum LuaToken
{
    TK_AND = 258,
    TK_BREAK = 259,
    TK_DO = 260,
    TK_ELSE = 261,
    TK_ELSEIF = 262,
    TK_END = 263,
    TK_FALSE = 264,
    TK_FOR = 265,
    TK_FUNCTION = 266,
    TK_IF = 267,
    TK_IN = 268,
    TK_LOCAL = 269,
    TK_NIL = 270,
    TK_NOT = 271,
    TK_OR = 272,
    TK_REPEAT = 273,
    TK_RETURN = 274,
    TK_THEN = 275,
    TK_TRUE = 276,
    TK_UNTIL = 277,
    TK_WHILE = 278,
    TK_CONCAT = 279,
    TK_DOTS = 280,
    TK_EQ = 281,
    TK_GE = 282,
    TK_LE = 283,
    TK_NE = 284,
    TK_NUMBER = 285,
    TK_NAME = 286,
    TK_STRING = 287,
    TK_ADD = 288,
    TK_SUB = 289,
    TK_MUL = 290,
    TK_DIV = 291,
    TK_MOD = 292,
    TK_POW = 293,
    TK_POUND = 294,
    TK_LT = 295,
    TK_GT = 296,
    TK_ASSIGN = 297,
    TK_BRACKET_LEFT = 298,
    TK_BRACKET_RIGHT = 299,
    TK_BRACE_OPEN = 300,
    TK_BRACE_CLOSE = 301,
    TK_SQUARE_BRACKET_LEFT = 302,
    TK_SQUARE_BRACKET_RIGHT = 303,
    TK_SEMICOLON = 304,
    TK_COLON = 305,
    TK_COMMA = 306,
    TK_DOT = 307,
    TK_EOF = 308,
}

public enum PropEnum
{
    channelType = 0,
    game = 1,
    mac = 2,
    imei = 3,
    osVer = 4,
    terminInfo = 5,
    media = 6,
    exitGame = 7,
}

/// <summary>
/// Numbered from 1, so a default SocketEvent of zero matches no named member.
/// </summary>
public enum SocketEvent
{
    Open = 1,
    Error = 2,
    Close = 3,
    Message = 4,
    Ping = 5,
    Pong = 6,
}
