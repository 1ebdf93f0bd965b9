<?xml version="1.0" encoding="utf-8"?>
<TS version="2.1" language="fr">
<context>
	<name>Melviren.Localization.Example</name>
	<message>
		<source>Hello, {0}!</source>
		<translation>Bonjour, {0} !</translation>
	</message>
	<message>
		<source>{0} files saved.</source>
		<translation>{0} fichiers enregistrés.</translation>
	</message>
	<message>
		<source>Close</source>
		<translation>Fermer</translation>
	</message>
	<message>
		<source>Quit</source>
		<translation type="unfinished"/>
	</message>
</context>
</TS>
