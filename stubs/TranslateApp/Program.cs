// Stand-in for the translation program that TxtInjection.GetTranslateStr starts: it prints the text it was given in 【】.
System.Console.WriteLine("【" + args[0] + "】");
