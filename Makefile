MCS = mcs -sdk:4.8 -nologo
SRC = src
APP = bin/ETS.Core.dll bin/SqlServerStandIn.dll bin/TagSimulator.exe bin/TagSimulator.exe.config bin/TagSimulator.xml bin/TrakSYS.db

all: $(APP)

bin/ETS.Core.dll: $(SRC)/ETS.Core/*.cs
	mkdir -p bin
	$(MCS) -target:library -out:$@ -r:System.Configuration -r:System.Data -r:System.Drawing -r:System.Windows.Forms -r:System.Xml $^

bin/SqlServerStandIn.dll: stubs/SqlServerStandIn.cs
	mkdir -p bin
	$(MCS) -target:library -out:$@ -r:System.Data -r:Mono.Data.Sqlite $^

bin/TagSimulator.TagSimulatorMain.resources: $(SRC)/TagSimulator/TagSimulator.resx $(SRC)/TagSimulator/TagSimulator.ico
	cd $(SRC)/TagSimulator && resgen TagSimulator.resx $(CURDIR)/$@

bin/TagSimulator.exe: $(SRC)/TagSimulator/TagSimulator.cs bin/TagSimulator.TagSimulatorMain.resources bin/ETS.Core.dll
	$(MCS) -target:winexe -out:$@ -r:System.Drawing -r:System.Windows.Forms -r:System.Xml -r:bin/ETS.Core.dll -resource:bin/TagSimulator.TagSimulatorMain.resources $<

bin/TagSimulator.exe.config: $(SRC)/TagSimulator/App.config
	cp $< $@

bin/TagSimulator.xml: $(SRC)/TagSimulator/TagSimulator.xml
	cp $< $@

bin/%.db: stubs/TrakSYS.sql
	rm -f $@
	sqlite3 $@ < $<

bin/TagSimulator.Tests.dll: tests/*.cs $(APP)
	$(MCS) -target:library -out:$@ -r:System.Data -r:System.Drawing -r:System.Windows.Forms -r:System.Xml -r:Mono.Data.Sqlite -r:bin/ETS.Core.dll -r:bin/TagSimulator.exe -r:/usr/lib/cli/nunit.framework-2.6.3/nunit.framework.dll tests/*.cs
	sed 's/TrakSYS\.db/Test.db/' bin/TagSimulator.exe.config > $@.config

test: bin/TagSimulator.Tests.dll bin/Fresh.db
	cd bin && rm -rf config && XDG_CONFIG_HOME=$(CURDIR)/bin/config nunit-console -nologo -noshadow TagSimulator.Tests.dll

run: all
	cd bin && mono TagSimulator.exe

clean:
	rm -rf bin

.PHONY: all test run clean
