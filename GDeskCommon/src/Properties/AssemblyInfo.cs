// Logger is the only caller of log4net, so this assembly's attribute configures it from the program's config file.
[assembly: log4net.Config.XmlConfigurator(Watch = false)]
