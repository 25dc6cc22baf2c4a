// Stand-in for a Minecraft Java game server, used as the server file of a server folder in tries
// and tests. It prints the usual start lines, reads commands from standard input, and for each TCP
// client on its server-port that sends a name line logs that player's join and, on disconnect,
// leave. Started with "--installServer" or "server -downloadMinecraft" it acts as a mod-loader
// installer instead: it puts a server jar beside itself and writes the run.bat that starts it.
import java.io.*;
import java.net.*;
import java.nio.file.*;
import java.text.SimpleDateFormat;
import java.util.*;
import java.util.concurrent.atomic.AtomicInteger;

public class GameServer {
    static final Set<String> players = Collections.synchronizedSet(new TreeSet<>());
    static final AtomicInteger entityIds = new AtomicInteger(100);
    static PrintWriter latestLog;

    public static void main(String[] args) throws Exception {
        List<String> arguments = Arrays.asList(args);
        if (arguments.contains("--installServer") || arguments.contains("-downloadMinecraft")) {
            install();
            return;
        }
        long started = System.currentTimeMillis();
        Files.createDirectories(Paths.get("logs"));
        latestLog = new PrintWriter(new FileWriter("logs/latest.log"), true);
        Properties properties = new Properties();
        try (Reader reader = new FileReader("server.properties")) {
            properties.load(reader);
        } catch (IOException e) {
            log("WARN", "server.properties not found, using defaults");
        }
        int port = Integer.parseInt(properties.getProperty("server-port", "25565").trim());
        log("INFO", "Starting minecraft server version 1.20.1");
        log("INFO", "Loading properties");
        log("INFO", "Default game type: SURVIVAL");
        log("INFO", "Starting Minecraft server on *:" + port);
        ServerSocket listener = new ServerSocket(port, 50, InetAddress.getByName("127.0.0.1"));
        Thread acceptor = new Thread(() -> acceptPlayers(listener));
        acceptor.setDaemon(true);
        acceptor.start();
        log("INFO", "Preparing level \"world\"");
        log("INFO", String.format("Done (%.3fs)! For help, type \"help\"", (System.currentTimeMillis() - started) / 1000.0));

        BufferedReader input = new BufferedReader(new InputStreamReader(System.in));
        String command;
        while ((command = input.readLine()) != null) {
            command = command.trim();
            if (command.equals("stop")) {
                break;
            } else if (command.equals("list")) {
                log("INFO", "There are " + players.size() + " of a max of 20 players online: " + String.join(", ", players));
            } else if (!command.isEmpty()) {
                log("INFO", "Unknown or incomplete command: " + command);
            }
        }
        log("INFO", "Stopping the server");
        log("INFO", "Saving worlds");
        listener.close();
        System.exit(0);
    }

    static void acceptPlayers(ServerSocket listener) {
        while (!listener.isClosed()) {
            try {
                Socket client = listener.accept();
                new Thread(() -> playerSession(client)).start();
            } catch (IOException e) {
                return;
            }
        }
    }

    static void playerSession(Socket client) {
        String name = null;
        try (BufferedReader reader = new BufferedReader(new InputStreamReader(client.getInputStream()))) {
            name = reader.readLine();
            if (name == null || name.trim().isEmpty()) return;
            name = name.trim();
            players.add(name);
            log("INFO", name + "[/" + client.getInetAddress().getHostAddress() + ":" + client.getPort()
                    + "] logged in with entity id " + entityIds.incrementAndGet() + " at (0.5, 64.0, 0.5)");
            while (reader.readLine() != null) { }
        } catch (IOException e) {
            // The client went away.
        } finally {
            if (name != null && players.remove(name)) log("INFO", name + " left the game");
        }
    }

    static void install() throws Exception {
        Path self = Paths.get(GameServer.class.getProtectionDomain().getCodeSource().getLocation().toURI());
        System.out.println("Installing server into " + Paths.get("").toAbsolutePath());
        Files.copy(self, Paths.get("server.jar"), StandardCopyOption.REPLACE_EXISTING);
        Files.write(Paths.get("run.bat"), Arrays.asList("@echo off", "java -Xmx1024M -jar server.jar nogui %*"));
        System.out.println("The server installed successfully");
    }

    static synchronized void log(String level, String message) {
        String line = "[" + new SimpleDateFormat("HH:mm:ss").format(new Date()) + "] [Server thread/" + level + "]: " + message;
        System.out.println(line);
        System.out.flush();
        if (latestLog != null) latestLog.println(line);
    }
}
