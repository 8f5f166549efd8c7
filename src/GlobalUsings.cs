// SettingsWindow and App name the services unqualified; SettingsWindowModern imports them itself.
global using Galretor.Services;
global using Galretor.Utils;
