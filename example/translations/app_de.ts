<?xml version="1.0" encoding="utf-8"?>
<TS version="2.1" language="de">
<context>
	<name>Melviren.Localization.Example</name>
	<message>
		<source>Hello, {0}!</source>
		<translation>Hallo, {0}!</translation>
	</message>
	<message>
		<source>{0} files saved.</source>
		<translation>{0} Dateien gespeichert.</translation>
	</message>
	<message>
		<source>Close</source>
		<translation>Schließen</translation>
	</message>
	<message>
		<source>Quit</source>
		<translation type="unfinished"/>
	</message>
</context>
</TS>
