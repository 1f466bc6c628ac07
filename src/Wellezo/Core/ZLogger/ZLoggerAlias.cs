// The SDK's Misocial files name their loggers "ZLogger.Logger"; this lets that name reach the
// Wellezo.Core.ZLogger namespace from anywhere in the assembly.
global using ZLogger = Wellezo.Core.ZLogger;
