// Plain stand-in for the game's Socket.IO server: rooms, games, rankings and the notice, all in memory.
// Usage: node server.js [port]   (listens on 127.0.0.1, default port 3000)
const http = require('http');
const { Server } = require('socket.io');

const env = (name, def) => Number(process.env[name] || def);
const ROUND_MS = env('ROUND_SECONDS', 60) * 1000;      // OnlineDefine.ROUND_TIME
const BREAK_MS = env('BREAK_SECONDS', 5) * 1000;       // OnlineDefine.ROUND_BREAK_TIME
const COUNTDOWN = env('COUNTDOWN_SECONDS', 30);        // result screen countdown, then back to the lobby
const GRACE_MS = env('GRACE_SECONDS', 30) * 1000;      // a dropped player may rejoin within this time
const TOTAL_ROUNDS = 2, SHOTS = 5, READY_WAIT_MS = 30000, SYNC_MS = 5000, PING_MS = 15000;
const RESULT_DELAY_MS = 5000;                          // the client shows results 5 s after game_over
const START_POINTS = 1000, ENTRY_FEE = 100, MATCH_SIZE = 2;
const NOTICE = { id: 'notice-1', title: 'Notice', message: 'Welcome to online play.' };

const players = new Map();   // id -> player
const byDevice = new Map();  // deviceId -> player
const rooms = new Map();     // id -> room
let queue = [];              // matchmaking player ids
let nextPlayerId = 1, nextRoomId = 1;
const log = (...a) => console.log('[server]', ...a);
const round1 = (x) => Math.round(x * 10) / 10;

// ---------- payload shapes (OnlineDefine.*.FromDictionary) ----------
const winRate = (p) => (p.totalGames ? Math.round((p.wins * 100) / p.totalGames) : 0);
const profile = (p) => ({ id: p.id, name: p.name, points: p.points, wins: p.wins, losses: p.losses,
  totalGames: p.totalGames, winRate: winRate(p), totalScore: p.totalScore, highestScore: p.highestScore });
const roomPlayer = (room, p) => ({ id: p.id, name: p.name, points: p.points, wins: p.wins, losses: p.losses,
  winRate: winRate(p), isReady: room.ready.has(p.id), isHost: room.hostId === p.id });
const roomData = (room) => ({ id: room.id, name: room.name, hostId: room.hostId, hostName: players.get(room.hostId).name,
  maxPlayers: room.maxPlayers, hasPassword: !!room.password, password: room.password || null,
  playerCount: room.players.length, status: room.status,
  players: room.players.map((id) => roomPlayer(room, players.get(id))) });
const roomListItem = (room) => ({ id: room.id, name: room.name, hostName: players.get(room.hostId).name,
  playerCount: room.players.length, maxPlayers: room.maxPlayers, hasPassword: !!room.password, status: room.status });

// ---------- sending ----------
const send = (p, event, data) => p && p.socket && p.socket.emit(event, data);
const toRoom = (room, event, data, exceptId) =>
  room.players.forEach((id) => id !== exceptId && send(players.get(id), event, data));
function broadcastRoomList() {
  const rooms_ = [...rooms.values()].map(roomListItem);
  for (const p of players.values()) if (!p.roomId) send(p, 'room_list_updated', { rooms: rooms_ });
}

// ---------- rooms ----------
function createRoom(host, name, maxPlayers, password) {
  const room = { id: String(nextRoomId++), name, hostId: host.id, maxPlayers, password: password || '',
    status: 'waiting', players: [host.id], ready: new Set(), game: null };
  rooms.set(room.id, room);
  host.roomId = room.id;
  return room;
}

function leaveQueue(p) { queue = queue.filter((id) => id !== p.id); }
// The client creates, joins or queues only from the lobby, so a room it still holds (e.g. after a reconnect
// without rejoin) is left first.
function leaveRoomAndQueue(p) { leaveQueue(p); if (p.roomId) removeFromRoom(p); }

// Takes a player out of their room for good (leave, kick, grace period over, back to the lobby).
function removeFromRoom(p, kicked) {
  const room = rooms.get(p.roomId);
  clearTimeout(p.graceTimer);
  if (!room) { p.roomId = null; return; }
  room.players = room.players.filter((id) => id !== p.id);
  room.ready.delete(p.id);
  p.roomId = null;
  const g = room.game;
  const inGame = g && g.status !== 'finished' && g.active.has(p.id);
  if (g) { g.active.delete(p.id); g.inResult.delete(p.id); }
  if (room.players.length === 0) {
    if (g) clearTimers(g);
    rooms.delete(room.id);
    return broadcastRoomList();
  }
  let newHost = null;
  if (room.hostId === p.id) { room.hostId = room.players[0]; newHost = players.get(room.hostId); }
  const left = { playerId: p.id, playerName: p.name, remainingPlayers: inGame ? g.active.size : room.players.length,
    newHostId: newHost ? newHost.id : null, newHostName: newHost ? newHost.name : null };
  if (kicked) {
    toRoom(room, 'player_kicked', { playerId: p.id, playerName: p.name, room: roomData(room) });
  } else if (inGame) {
    toRoom(room, 'player_left_permanently', left);
  } else {
    toRoom(room, 'player_left', { playerId: p.id, playerName: p.name, room: roomData(room) });
    if (newHost) toRoom(room, 'player_left_permanently', left);
  }
  if (inGame) {
    if (g.active.size < 2) gameOver(room, 'PLAYERS_LEFT');
    else progress(room);
  }
  if (g && g.status === 'finished' && g.inResult.size === 0) room.game = null;
  broadcastRoomList();
}

// ---------- game ----------
const clearTimers = (g) => { clearTimeout(g.timer); clearTimeout(g.breakTimer); clearInterval(g.syncTimer); };
const connectedActive = (g) => [...g.active].filter((id) => players.get(id).socket);
const orderList = (g) => g.order.map((id) => ({ id, name: players.get(id).name }));
const shotScores = (g, id) => g.shots[id].map((s) => s.score);

function startGame(room) {
  const ids = [...room.players];
  const g = { status: 'preparing', round: 0, order: ids, active: new Set(ids), inResult: new Set(), ready: new Set(),
    scores: {}, shots: {}, roundShotCount: {}, roundStartTime: 0, result: null };
  ids.forEach((id) => { g.scores[id] = 0; g.shots[id] = []; g.roundShotCount[id] = 0; players.get(id).points -= ENTRY_FEE; });
  room.game = g;
  room.status = 'playing';
  toRoom(room, 'game_preparing', { entryFee: ENTRY_FEE, totalRounds: TOTAL_ROUNDS, shotsPerRound: SHOTS,
    roundTime: ROUND_MS, playerOrder: orderList(g), scores: g.scores });
  g.timer = setTimeout(() => startRound(room, 1), READY_WAIT_MS);
  broadcastRoomList();
  log(`room ${room.id}: game preparing (${ids.length} players)`);
}

// Ends the round once every connected player has fired, or starts the next one once all are ready.
function progress(room) {
  const g = room.game, on = connectedActive(g);
  if (g.status === 'playing' && on.length && on.every((id) => g.roundShotCount[id] >= SHOTS)) endRound(room);
  else advance(room);
}

// Starts the next round once every connected player is ready (and the break is over).
function advance(room) {
  const g = room.game;
  if (!g || connectedActive(g).some((id) => !g.ready.has(id))) return;
  if (g.status === 'preparing') startRound(room, 1);
  else if (g.status === 'round_break' && g.breakOver) startRound(room, g.round + 1);
}

function startRound(room, n) {
  const g = room.game;
  clearTimers(g);
  Object.assign(g, { status: 'playing', round: n, roundStartTime: Date.now(), ready: new Set(), breakOver: false });
  g.order.forEach((id) => { g.roundShotCount[id] = 0; });
  toRoom(room, 'round_started', { round: n, totalRounds: TOTAL_ROUNDS, shotsPerRound: SHOTS, roundTime: ROUND_MS,
    scores: g.scores, playerOrder: orderList(g) });
  g.timer = setTimeout(() => endRound(room), ROUND_MS);
  g.syncTimer = setInterval(() => toRoom(room, 'time_sync',
    { round: n, remainingTime: Math.max(0, ROUND_MS - (Date.now() - g.roundStartTime)) }), SYNC_MS);
  log(`room ${room.id}: round ${n} started`);
}

function endRound(room) {
  const g = room.game;
  clearTimers(g);
  const shots = {};
  for (const id of g.order) {
    // Shots not fired in time count as 0-point timeouts.
    for (let c = g.roundShotCount[id]; g.active.has(id) && c < SHOTS; c++) {
      g.shots[id].push({ round: g.round, shotNumber: (g.round - 1) * SHOTS + c + 1, score: 0,
        bulletLocalX: 0, bulletLocalY: 0, timestamp: Date.now(), isTimeout: true });
    }
    g.roundShotCount[id] = SHOTS;
    shots[id] = g.shots[id].filter((s) => s.round === g.round);
  }
  toRoom(room, 'round_ended', { round: g.round, scores: g.scores, shots });
  if (g.round >= TOTAL_ROUNDS) return gameOver(room, null);
  g.status = 'round_break';
  toRoom(room, 'round_break', { nextRound: g.round + 1, breakTime: BREAK_MS, scores: g.scores });
  g.breakTimer = setTimeout(() => { g.breakOver = true; advance(room); }, BREAK_MS);
  g.timer = setTimeout(() => startRound(room, g.round + 1), BREAK_MS + READY_WAIT_MS);
}

function gameOver(room, earlyEndReason) {
  const g = room.game;
  clearTimers(g);
  const board = [...g.order].sort((a, b) => g.scores[b] - g.scores[a]);
  const top = board.filter((id) => g.active.has(id) && g.scores[id] === g.scores[board[0]]);
  const isTie = !earlyEndReason && top.length > 1;
  const pot = ENTRY_FEE * g.order.length;
  const pointChanges = board.map((id, i) => {
    const p = players.get(id);
    let earned = 0, refund = false;
    if (earlyEndReason) { if (g.active.has(id)) { earned = ENTRY_FEE; refund = true; } }
    else {
      if (top.includes(id)) earned = Math.floor(pot / top.length);
      p.totalGames++;
      if (!isTie && top.includes(id)) p.wins++; else if (!top.includes(id)) p.losses++;
      p.totalScore = round1(p.totalScore + g.scores[id]);
      p.highestScore = Math.max(p.highestScore, g.scores[id]);
    }
    p.points += earned;
    return { playerId: id, playerName: p.name, rank: i + 1, pointsEarned: earned, netChange: earned - ENTRY_FEE,
      totalPoints: p.points, isRefund: refund };
  });
  const leaderboard = board.map((id, i) => ({ playerId: id, playerName: players.get(id).name,
    totalScore: g.scores[id], placement: i + 1 }));
  g.result = { leaderboard, pointChanges, isEarlyEnd: !!earlyEndReason, earlyEndReason };
  g.status = 'finished';
  g.inResult = new Set(room.players);
  room.status = 'waiting';
  room.ready.clear();
  toRoom(room, 'game_over', { ...g.result, isTie, countdown: COUNTDOWN, message: null });
  // Whoever has not gone back to the room when the result countdown ends is sent to the lobby.
  g.timer = setTimeout(() => {
    for (const id of [...g.inResult]) {
      const p = players.get(id);
      removeFromRoom(p);
      send(p, 'return_to_lobby', {});
    }
  }, RESULT_DELAY_MS + COUNTDOWN * 1000);
  broadcastRoomList();
  log(`room ${room.id}: game over${earlyEndReason ? ' (' + earlyEndReason + ')' : ''}`);
}

function gameState(room) {
  const g = room.game;
  return { status: g.status, round: g.round, totalRounds: TOTAL_ROUNDS, shotsPerRound: SHOTS, roundTime: ROUND_MS,
    roundStartTime: g.roundStartTime, scores: g.scores, roundShotCount: g.roundShotCount, playerOrder: orderList(g),
    shots: g.shots, ...(g.result || {}) };
}

// ---------- matchmaking ----------
function tryMatch() {
  queue = queue.filter((id) => { const p = players.get(id); return p.socket && !p.roomId; });
  while (queue.length >= MATCH_SIZE) {
    const ids = queue.splice(0, MATCH_SIZE);
    const room = createRoom(players.get(ids[0]), `Match ${nextRoomId}`, MATCH_SIZE, '');
    ids.slice(1).forEach((id) => { room.players.push(id); players.get(id).roomId = room.id; });
    ids.forEach((id) => send(players.get(id), 'matchmaking_found', { room: roomData(room) }));
    log(`matchmaking: room ${room.id} for players ${ids.join(', ')}`);
    broadcastRoomList();
  }
}

// ---------- event handlers: (player, data, ok, fail) ----------
const inRoom = (p) => rooms.get(p.roomId);
const handlers = {
  update_name(p, d, ok, fail) {
    const name = String(d.newName || '').trim();
    if (!name || name.length > 20) return fail('INVALID_NAME');
    p.name = name;
    ok();
  },
  get_points: (p, d, ok) => ok({ playerInfo: profile(p) }),
  get_room_list: (p, d, ok) => ok({ rooms: [...rooms.values()].map(roomListItem) }),
  get_ranking(p, d, ok) {
    const ranked = [...players.values()].filter((x) => x.totalGames > 0)
      .sort((a, b) => b.points - a.points || b.wins - a.wins || a.id - b.id);
    ok({ ranking: ranked.slice(0, 100).map((x, i) => ({ rank: i + 1, name: x.name, points: x.points,
      wins: x.wins, losses: x.losses, winRate: winRate(x) })) });
  },
  create_room(p, d, ok, fail) {
    const name = String(d.roomName || '').trim();
    if (!name) return fail('INVALID_ROOM_NAME');
    leaveRoomAndQueue(p);
    const room = createRoom(p, name, Math.min(6, Math.max(2, Number(d.maxPlayers) || 4)), d.password);
    ok({ room: roomData(room) });
    broadcastRoomList();
  },
  join_room(p, d, ok, fail) {
    leaveRoomAndQueue(p);
    const room = rooms.get(String(d.roomId));
    if (!room) return fail('ROOM_NOT_FOUND');
    if (room.status === 'playing') return fail('Game already in progress');
    if (room.players.length >= room.maxPlayers) return fail('ROOM_FULL');
    if (room.password && d.password !== room.password) return fail('WRONG_PASSWORD');
    if (p.points < ENTRY_FEE) return fail('INSUFFICIENT_POINTS');
    room.players.push(p.id);
    p.roomId = room.id;
    ok({ room: roomData(room) });
    toRoom(room, 'player_joined', { player: roomPlayer(room, p), room: roomData(room) }, p.id);
    broadcastRoomList();
  },
  leave_room(p, d, ok) {
    ok();
    removeFromRoom(p);
  },
  set_ready(p, d, ok, fail) {
    const room = inRoom(p);
    if (!room || room.status !== 'waiting') return fail('NOT_IN_ROOM');
    if (d.isReady) room.ready.add(p.id); else room.ready.delete(p.id);
    ok();
    toRoom(room, 'player_ready_changed', { playerId: p.id, playerName: p.name, isReady: !!d.isReady, room: roomData(room) });
  },
  start_game(p, d, ok, fail) {
    const room = inRoom(p);
    if (!room || room.hostId !== p.id) return fail('NOT_HOST');
    if (room.status !== 'waiting' || (room.game && room.game.inResult.size)) return fail('NOT_ALL_READY');
    if (room.players.length < 2) return fail('NOT_ENOUGH_PLAYERS');
    if (room.players.some((id) => id !== p.id && !room.ready.has(id))) return fail('NOT_ALL_READY');
    if (room.players.some((id) => players.get(id).points < ENTRY_FEE)) return fail('INSUFFICIENT_POINTS');
    ok();
    startGame(room);
  },
  client_ready_to_play(p, d, ok, fail) {
    const room = inRoom(p);
    if (!room || !room.game || room.game.status !== 'preparing') return fail('NOT_PREPARING');
    room.game.ready.add(p.id);
    ok();
    advance(room);
  },
  client_round_ready(p, d, ok, fail) {
    const room = inRoom(p);
    if (!room || !room.game || room.game.status !== 'round_break') return fail('NOT_IN_BREAK');
    room.game.ready.add(p.id);
    ok();
    advance(room);
  },
  submit_shot(p, d, ok, fail) {
    const room = inRoom(p), g = room && room.game;
    if (!g || g.status !== 'playing' || !g.active.has(p.id)) return fail('NOT_PLAYING');
    if (g.roundShotCount[p.id] >= SHOTS) return fail('NO_SHOTS_LEFT');
    const count = ++g.roundShotCount[p.id];
    const score = round1(Math.min(10.9, Math.max(0, Number(d.score) || 0)));
    const shot = { round: g.round, shotNumber: (g.round - 1) * SHOTS + count, score,
      bulletLocalX: Number(d.bulletLocalX) || 0, bulletLocalY: Number(d.bulletLocalY) || 0,
      timestamp: Date.now(), isTimeout: false };
    g.shots[p.id].push(shot);
    g.scores[p.id] = round1(g.scores[p.id] + score);
    ok({ score, shotNumber: count, totalScore: g.scores[p.id] });
    toRoom(room, 'shot_fired', { playerId: p.id, playerName: p.name, ...shot, roundShotCount: count,
      roundScores: shotScores(g, p.id), totalScore: g.scores[p.id] });
    progress(room);
  },
  return_to_room(p, d, ok, fail) {
    const room = inRoom(p), g = room && room.game;
    if (!room || (g && g.status !== 'finished')) return fail('NOT_IN_RESULT');
    if (p.points < ENTRY_FEE) { fail('INSUFFICIENT_POINTS'); return removeFromRoom(p); }
    if (g) g.inResult.delete(p.id);
    ok({ room: roomData(room) });
    room.players.forEach((id) => id !== p.id && !(g && g.inResult.has(id)) &&
      send(players.get(id), 'return_to_room', { room: roomData(room) }));
    if (g && g.inResult.size === 0) { clearTimers(g); room.game = null; }
  },
  start_matchmaking(p, d, ok, fail) {
    if (p.roomId) removeFromRoom(p);
    if (p.points < ENTRY_FEE) return fail('INSUFFICIENT_POINTS');
    if (!queue.includes(p.id)) queue.push(p.id);
    ok({ queuePosition: queue.indexOf(p.id) + 1 });
    tryMatch();
  },
  cancel_matchmaking(p, d, ok) { leaveQueue(p); ok(); },
  get_matchmaking_status: (p, d, ok) =>
    ok({ inQueue: queue.includes(p.id), queuePosition: queue.indexOf(p.id) + 1, queueSize: queue.length }),
  send_emote(p, d, ok, fail) {
    const room = inRoom(p);
    if (!room) return fail('NOT_IN_ROOM');
    ok();
    toRoom(room, 'emote_received', { playerId: p.id, playerName: p.name, emoteId: Number(d.emoteId) || 0 });
  },
  send_chat_message(p, d, ok, fail) {
    const room = inRoom(p), message = String(d.message || '').trim().slice(0, 200);
    if (!room) return fail('NOT_IN_ROOM');
    if (!message) return fail('EMPTY_MESSAGE');
    ok();
    toRoom(room, 'chat_message_received', { playerId: p.id, playerName: p.name, message, timestamp: Date.now() });
  },
  kick_player(p, d, ok, fail) {
    const room = inRoom(p), target = players.get(Number(d.targetPlayerId));
    if (!room || room.hostId !== p.id) return fail('NOT_HOST');
    if (room.status !== 'waiting') return fail('GAME_IN_PROGRESS');
    if (!target || target.roomId !== room.id || target === p) return fail('PLAYER_NOT_FOUND');
    ok();
    removeFromRoom(target, true);
    send(target, 'kicked_from_room', {});
  },
  rejoin_room(p, d, ok, fail) {
    const room = rooms.get(String(d.roomId));
    if (!room || p.roomId !== room.id) return fail('REJOIN_FAILED');
    if (room.game && room.game.status !== 'finished') return fail('USE_REJOIN_GAME');
    clearTimeout(p.graceTimer);
    ok({ room: roomData(room) });
    toRoom(room, 'player_rejoined_room', { player: roomPlayer(room, p), room: roomData(room) }, p.id);
  },
  rejoin_game(p, d, ok, fail) {
    const room = rooms.get(String(d.roomId)), g = room && room.game;
    if (!g || p.roomId !== room.id) return fail('REJOIN_FAILED');
    clearTimeout(p.graceTimer);
    ok({ gameState: gameState(room) });
    if (g.status !== 'finished') {
      toRoom(room, 'player_reconnected', { playerId: p.id, playerName: p.name, remainingPlayers: connectedActive(g).length }, p.id);
    }
  },
};

function login(socket, d, ok, fail) {
  const deviceId = String(d.deviceId || '');
  if (!deviceId) return fail('NO_DEVICE_ID');
  let p = byDevice.get(deviceId);
  if (!p) {
    const id = nextPlayerId++;
    p = { id, deviceId, name: String(d.playerID || '').trim() || `Player${id}`, points: START_POINTS,
      wins: 0, losses: 0, totalGames: 0, totalScore: 0, highestScore: 0, socket: null, roomId: null };
    players.set(id, p);
    byDevice.set(deviceId, p);
  } else if (p.socket && p.socket !== socket) {
    // A second login of the same device: the first session is logged out and leaves its room.
    const old = p.socket;
    p.socket = null;
    old.data.playerId = null;
    old.emit('force_logout', { reason: 'DUPLICATE_LOGIN' });
    setTimeout(() => old.disconnect(true), 500);
    leaveRoomAndQueue(p);
  }
  p.socket = socket;
  socket.data.playerId = p.id;
  ok({ player: profile(p) });
  log(`login ${p.name} (id ${p.id}, device ${deviceId})`);
}

function onDisconnect(socket) {
  const p = players.get(socket.data.playerId);
  if (!p || p.socket !== socket) return;
  p.socket = null;
  leaveQueue(p);
  const room = inRoom(p);
  if (!room) return;
  const g = room.game, playing = g && g.status !== 'finished' && g.active.has(p.id);
  if (playing) {
    toRoom(room, 'player_disconnected_during_game', { playerId: p.id, playerName: p.name,
      remainingPlayers: connectedActive(g).length, gracePeriod: GRACE_MS, isGracePeriod: true });
    progress(room);
  } else if (g) {
    toRoom(room, 'player_disconnected', { playerId: p.id, playerName: p.name });
  } else {
    toRoom(room, 'player_disconnected_in_room', { playerId: p.id, playerName: p.name,
      remainingPlayers: room.players.filter((id) => players.get(id).socket).length });
  }
  p.graceTimer = setTimeout(() => removeFromRoom(p), GRACE_MS);
}

// ---------- HTTP (notice) and Socket.IO ----------
const httpServer = http.createServer((req, res) => {
  if (req.method === 'GET' && req.url.split('?')[0] === '/notice') {
    res.writeHead(200, { 'Content-Type': 'application/json; charset=utf-8' });
    return res.end(JSON.stringify(NOTICE));
  }
  res.writeHead(404);
  res.end();
});
const io = new Server(httpServer, { allowEIO3: true, serveClient: false });

io.engine.on('connection', (conn) => {
  if (conn.protocol !== 3) return;
  conn.on('packet', (packet) => {
    // The client sends no Engine.IO pings; any packet from it (server_ping answers, heartbeats) keeps it alive.
    conn.resetPingTimeout();
    // Socket.IO joins an EIO3 client to "/" by itself; the client's own "40" would count as a second connect.
    if (packet.type === 'message' && packet.data === '0') packet.type = 'noop';
  });
});

io.on('connection', (socket) => {
  socket.onAny((event, ...args) => {
    const ack = typeof args[args.length - 1] === 'function' ? args.pop() : () => {};
    const data = args[0] && typeof args[0] === 'object' ? args[0] : {};
    const ok = (extra) => ack({ success: true, ...extra });
    const fail = (error) => ack({ success: false, error });
    if (event === 'client_pong') return;
    if (event === 'ping_server') return ok({ clientTime: data.clientTime, serverTime: Date.now() });
    if (event === 'login') return login(socket, data, ok, fail);
    const p = players.get(socket.data.playerId);
    if (!Object.hasOwn(handlers, event)) return fail('UNKNOWN_EVENT');
    if (!p || p.socket !== socket) return fail('NOT_LOGGED_IN');
    handlers[event](p, data, ok, fail);
  });
  socket.on('disconnect', () => onDisconnect(socket));
});

setInterval(() => io.emit('server_ping', { timestamp: Date.now() }), PING_MS);

function shutdown() {
  log('shutting down');
  io.emit('server_shutdown', {});
  setTimeout(() => { io.close(); process.exit(0); }, 300);
}
process.on('SIGINT', shutdown);
process.on('SIGTERM', shutdown);

const port = Number(process.argv[2]) || 3000;
httpServer.listen(port, '127.0.0.1', () => log(`listening on 127.0.0.1:${port}`));
